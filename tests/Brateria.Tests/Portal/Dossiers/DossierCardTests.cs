/*
 * Checks the deadline colour thresholds by building a card whose deadline lies a given number of
 * days from today's UTC date.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Xunit;

namespace Brateria.Tests.Portal.Dossiers;

/// <summary>
/// The home page's dossier card colours the deadline by its status: expired red, within two weeks
/// orange, otherwise black.
/// </summary>
public class DossierCardTests
{
    /// <summary>
    /// Only Deadline varies between cases; the other members just fill out the required view model
    /// and status.
    /// </summary>
    private static DossierCard CardWithDeadlineIn(int days) => new()
    {
        Dossier = new DossierViewModel
        {
            Id = 1,
            ExternalTenantId = Guid.NewGuid(),
            CreatedByExternalId = Guid.NewGuid(),
            DossierName = "Wob-verzoek",
            ApplicantName = "Aanvrager",
            Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(days),
            CreatedByUserId = 1,
            CreatedAt = DateTime.UtcNow,
            UserStatus = new DossierStatusViewModel
            {
                Id = Guid.NewGuid(),
                IsSystem = true,
                Value = "Open",
                IsActive = true,
                Key = Guid.NewGuid(),
                DisplayType = DisplayType.Primary,
                WithDate = false,
                IsRemovable = false
            }
        }
    };

    /// <summary>
    /// -1 is one day past the deadline; 14 is the last day that counts as within two weeks and 15
    /// the first day outside, so the cases pin both boundaries.
    /// </summary>
    [Theory]
    [InlineData(-1, "red")]
    [InlineData(14, "orange")]
    [InlineData(15, "black")]
    public void Deadline_colour_follows_its_status(int days, string colour)
    {
        Assert.Equal(colour, CardWithDeadlineIn(days).GetDeadlineColor());
    }
}
