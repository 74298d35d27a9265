/*
 * Converts one subset response from the dossiers API into a list-row view model that always starts
 * unselected. A response without an Id or SubsetName is rejected with
 * RequiredPropertyIsNullException. Otherwise the tenant's subset user statuses are loaded and the
 * one whose Key equals the response's UserStatusKey is attached.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;

namespace Brateria.DossierManager.Portal.Core.Subsets.Creators;

[ScopedLifetime]
internal sealed class SubsetListItemViewModelCreator : ICreator<GetSubsetResponseDto, SubsetListItemViewModel>
{
  private readonly ISettingService _settingService;

  public SubsetListItemViewModelCreator(ISettingService settingService)
  {
    _settingService = settingService;
  }

  public async ValueTask<SubsetListItemViewModel> CreateAsync(GetSubsetResponseDto source)
  {
    if (source.Id is null)
    {
      throw new RequiredPropertyIsNullException(nameof(source.Id));
    }

    if (source.SubsetName is null)
    {
      throw new RequiredPropertyIsNullException(nameof(source.SubsetName));
    }

    // The statuses are fetched on every call, so building a list of n rows asks the setting
    // service n times.
    var possibleUserStatuses = await _settingService.GetSubsetUserStatusesByExternalTenantIdAsync();

    // First throws InvalidOperationException when no status has a matching key, so an unknown key
    // fails the whole conversion. The Guid cast cannot fail because Id was checked above.
    return new SubsetListItemViewModel
    {
      IsSelected = false,
      Id = (Guid)source.Id,
      SubsetName = source.SubsetName,
      UserStatus = possibleUserStatuses.First(
        a => a.Key == source.UserStatusKey),
      Comment = source.Comment,
      Tags = source.Tags
    };
  }
}
