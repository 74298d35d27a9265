/*
 * Builds a TenantViewModel from a virtual tenant response and requires its id, name and
 * identity-provider tenant id. UserViewModelCreator depends on a creator of this kind for a user's
 * optional tenant.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
internal sealed class TenantViewModelCreator : ICreator<GetVirtualTenantResponseDto, TenantViewModel>
{
    public ValueTask<TenantViewModel> CreateAsync(GetVirtualTenantResponseDto source)
    {
        // A missing required value throws RequiredPropertyIsNullException naming it. The checks
        // run in the order Id, TenantName, IdpTenantId.
        if (!source.Id.HasValue) throw new RequiredPropertyIsNullException(nameof(source.Id));
        if (source.TenantName is null) throw new RequiredPropertyIsNullException(nameof(source.TenantName));
        if (!source.IdpTenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IdpTenantId));
        // Deduplicate is renamed to DeduplicateDossiers and copied without a check, unlike the
        // three unwrapped values.
        return new ValueTask<TenantViewModel>(new TenantViewModel
        {
            TenantId = source.Id.Value,
            TenantName = source.TenantName,
            IdpTenantId = source.IdpTenantId.Value,
            DeduplicateDossiers = source.Deduplicate
        });
    }
}
