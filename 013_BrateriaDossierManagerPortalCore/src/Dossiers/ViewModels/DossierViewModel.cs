/*
 * Carries one dossier's display data and derives, from its deadline and today's UTC date, the days
 * remaining and a deadline band; both are recomputed on every read.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public record DossierViewModel
{
    public required int Id { get; set; }
    public required Guid ExternalTenantId { get; set; }
    public required Guid CreatedByExternalId { get; set; }
    public required string DossierName { get; set; }
    public required string ApplicantName { get; set; }
    public required DateOnly Deadline { get; set; }
    public required int CreatedByUserId { get; set; }
    public required DateTime CreatedAt { get; set; }
    public required DossierStatusViewModel UserStatus { get; set; }
    public DateOnly? UserStatusEndDate { get; set; }
    public string? Comment { get; set; }
    public string[]? Tags { get; set; }
    public IEnumerable<DossierUserViewModel>? AssignedUsers { get; set; }
    public bool ExternalExport { get; set; }
    public double? ProgressPercentage { get; set; }
    public bool? Deduplicate { get; set; }
    public int? DocumentCount { get; set; }
    public int DaysUntilDeadline 
    { 
        get 
        {
            // Uses the UTC date, so the count changes at UTC midnight rather than local midnight.
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            // A deadline three days ahead gives 3, and one that was yesterday gives -1.
            return Deadline.DayNumber - today.DayNumber;
        }
    }

    public DeadlineStatus DeadlineStatus
    {
        get
        {
            var daysUntilDeadline = DaysUntilDeadline;

            // A negative count means the deadline date is already past.
            if (daysUntilDeadline < 0)
            {
                return DeadlineStatus.Expired;
            }

            // Zero to 14 days, the deadline day included, means near expiry; 15 or more is within
            // term.
            if (daysUntilDeadline <= 14)
            {
                return DeadlineStatus.NearExpiry;
            }
            
            return DeadlineStatus.WithinTerm;
        }
    }
}
