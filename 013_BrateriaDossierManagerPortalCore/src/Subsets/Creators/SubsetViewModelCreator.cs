/*
 * Converts one subset response from the dossiers API into the detail view model for a single
 * subset. It requires Id, SubsetName and CreatedAt, and throws RequiredPropertyIsNullException
 * naming the first of these that is null. It then resolves the user status by matching
 * UserStatusKey against the tenant's subset statuses from the setting service.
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
internal sealed class SubsetViewModelCreator : ICreator<GetSubsetResponseDto, SubsetViewModel>
{
  private readonly ISettingService _settingService;

  public SubsetViewModelCreator(ISettingService settingService)
  {
    _settingService = settingService;
  }

  public async ValueTask<SubsetViewModel> CreateAsync(GetSubsetResponseDto source)
  {
    if (source.Id is null)
    {
      throw new RequiredPropertyIsNullException(nameof(source.Id));
    }

    if (source.SubsetName is null)
    {
      throw new RequiredPropertyIsNullException(nameof(source.SubsetName));
    }

    // The list-row creator does not check CreatedAt, but this one must, because the detail model
    // casts it to a non-nullable DateTime.
    if (source.CreatedAt is null)
    {
      throw new RequiredPropertyIsNullException(nameof(source.CreatedAt));
    }

    var possibleUserStatuses = await _settingService.GetSubsetUserStatusesByExternalTenantIdAsync();

    // First throws when no status matches UserStatusKey, so the conversion fails instead of
    // producing a model without a status.
    return new SubsetViewModel
    {
      Id = (Guid)source.Id,
      SubsetName = source.SubsetName,
      CreatedAt = (DateTime)source.CreatedAt,
      UserStatus = possibleUserStatuses.First(
        a => a.Key == source.UserStatusKey),
      Comment = source.Comment,
      Tags = source.Tags
    };
  }
}
