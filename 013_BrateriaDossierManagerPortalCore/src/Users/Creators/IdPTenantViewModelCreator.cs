/*
 * Turns an identity-provider tenant response into an IdPTenantViewModel, rejecting any response
 * that lacks its identifier or name before the model is built.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
internal sealed class IdPTenantViewModelCreator : ICreator<GetIdPTenantResponseDto, IdPTenantViewModel>
{
    public ValueTask<IdPTenantViewModel> CreateAsync(GetIdPTenantResponseDto source)
    {
        // Both checks run before construction, so a missing Id or IdPTenantName throws
        // RequiredPropertyIsNullException naming that property instead of returning a half-filled
        // model.
        if (!source.Id.HasValue) throw new RequiredPropertyIsNullException(nameof(source.Id));
        if (source.IdPTenantName is null) throw new RequiredPropertyIsNullException(nameof(source.IdPTenantName));
        // After the checks, Id.Value cannot throw.
        return new ValueTask<IdPTenantViewModel>(new IdPTenantViewModel
        {
            IdPTenantId = source.Id.Value,
            IdPTenantName = source.IdPTenantName
        });
    }
}
