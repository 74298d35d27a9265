/*
 * Builds a DossierViewModel from a dossier service response. Required DTO fields are checked
 * first. The dossier's status key is then resolved against the user status list from
 * ISettingService, and each assigned user is mapped through the injected user view model creator.
 * The resolved status and the mapped users are both placed on the result, so CreateAsync awaits
 * two separate pieces of async work.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

[ScopedLifetime]
internal sealed class DossierViewModelCreator : ICreator<GetDossierResponseDto, DossierViewModel>
{
    /// <summary>
    /// Supplies the list of dossier user statuses that the status key is looked up in.
    /// </summary>
    private readonly ISettingService _settingService;
    /// <summary>
    /// Maps each assigned user DTO to a DossierUserViewModel.
    /// </summary>
    private readonly ICreator<UserResponseDto, DossierUserViewModel> _userViewModelCreator;

    public DossierViewModelCreator(ISettingService settingService, ICreator<UserResponseDto, DossierUserViewModel> userViewModelCreator)
    {
        _settingService = settingService;
        _userViewModelCreator = userViewModelCreator;
    }

    /// <inheritdoc />
    public async ValueTask<DossierViewModel> CreateAsync(GetDossierResponseDto source)
    {
        // All eleven required fields are checked before any await. A DTO that fails a check
        // therefore throws RequiredPropertyIsNullException for the first missing field, and the
        // status list is never fetched.
        if (source.Id is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Id));
        }

        if (source.ApplicantName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ApplicantName));
        }

        if (source.DossierName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierName));
        }

        if (source.Deadline is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Deadline));
        }

        if (source.CreatedByUserId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.CreatedByUserId));
        }

        if (source.CreatedAt == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.CreatedAt));
        }

        if (source.UserStatusKey is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.UserStatusKey));
        }

        if (source.ExternalTenantId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        if (source.CreatedByExternalId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.CreatedByExternalId));
        }

        if (source.ProgressPercentage is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ProgressPercentage));
        }

        if (source.Deduplicate is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Deduplicate));
        }

        // The status list is fetched again on every call, so mapping many dossiers fetches it once
        // per dossier.
        var userStatuses = await _settingService.GetDossierUserStatusesByExternalTenantIdAsync();

        // UserStatus is chosen with First, so a key that matches no fetched status throws
        // InvalidOperationException instead of leaving the status null. GetValueOrDefault is safe
        // here because the key was already checked for null. UserStatusEndDate, Comment, Tags,
        // ExternalExport and DocumentCount are not checked and may be null. ProgressPercentage is
        // clamped to 0..100, so 120 becomes 100 and -5 becomes 0.
        var testUserResult = new DossierViewModel
        {
            Id = source.Id.Value,
            ExternalTenantId = source.ExternalTenantId.Value,
            CreatedByExternalId = source.CreatedByExternalId.Value,
            DossierName = source.DossierName,
            ApplicantName = source.ApplicantName,
            Deadline = source.Deadline.Value,
            CreatedByUserId = source.CreatedByUserId.Value,
            CreatedAt = source.CreatedAt.Value,
            UserStatus = userStatuses.First(d => d.Key == source.UserStatusKey.GetValueOrDefault()),
            UserStatusEndDate = source.UserStatusEndDate,
            Comment = source.Comment,
            Tags = source.Tags,
            AssignedUsers = await source.AssignedUsers.SelectAsync(_userViewModelCreator.CreateAsync),
            ExternalExport = source.ExternalExport,
            ProgressPercentage = Math.Clamp(source.ProgressPercentage.Value, 0, 100),
            Deduplicate = source.Deduplicate,
            DocumentCount = source.DocumentCount
        };

        return testUserResult;
    }
}
