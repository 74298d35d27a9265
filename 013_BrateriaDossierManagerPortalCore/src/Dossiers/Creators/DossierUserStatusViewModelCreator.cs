/*
 * Maps a settings-service dossier user status DTO onto a DossierStatusViewModel, refusing to build
 * one while any required field is missing. The DTO's nullable fields are checked first and then
 * unwrapped into the view model's non-nullable properties.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

[ScopedLifetime]
internal sealed class DossierUserStatusViewModelCreator : ICreator<GetDossierUserStatusResponseDto, DossierStatusViewModel>
{
    /// <inheritdoc />
    public ValueTask<DossierStatusViewModel> CreateAsync(GetDossierUserStatusResponseDto source)
    {
        // The checks run in this order and stop at the first null, so the exception names only
        // that one property. Id is not checked and is copied as it is, even when null.
        if (source.Value == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Value));
        }

        if (source.IsActive is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsActive));
        }

        if (source.DisplayType is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DisplayType));
        }

        if (source.IsSystem is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsSystem));
        }

        if (source.WithDate is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.WithDate));
        }

        if (source.Key is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Key));
        }

        // Each .Value below is reached only after its null check has passed. IsRemovable is the
        // one optional flag: a missing value becomes false.
        var mapped = new DossierStatusViewModel
        {
            Id = source.Id,
            Value = source.Value,
            Key = source.Key.Value,
            IsActive = source.IsActive.Value,
            DisplayType = source.DisplayType.Value,
            IsSystem = source.IsSystem.Value,
            WithDate = source.WithDate.Value,
            IsRemovable = source.IsRemovable.GetValueOrDefault(),
        };

        return ValueTask.FromResult(mapped);
    }
}
