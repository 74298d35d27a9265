/*
 * Resolves the identity-provider tenant id behind the signed-in user's virtual tenant by following
 * three links in turn: the VirtualTenantId custom claim, the virtual tenant record, and that
 * tenant's identity-provider tenant record. A missing link at any step throws
 * RequiredPropertyIsNullException instead of returning a value.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.Providers;

[ScopedLifetime]
internal sealed class IdPIdProvider : IIdPIdProvider
{
    private readonly IIdPTenantRepository _idPTenantRepository;
    private readonly IVirtualTenantRepository _virtualTenantRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    
    public IdPIdProvider(IIdPTenantRepository idPTenantRepository, IVirtualTenantRepository virtualTenantRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _idPTenantRepository = idPTenantRepository;
        _virtualTenantRepository = virtualTenantRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }
    
    public async Task<string> GetId()
    {
        var tenantId = _authenticatedCustomClaimsProvider.GetUserClaims().VirtualTenantId;

        if (tenantId == null)
        {
            throw new RequiredPropertyIsNullException("VirtualTenantId");
        }
        
        var tenant = await _virtualTenantRepository.GetTenantByIdAsync(tenantId.Value);
        if (tenant == null)
        {
            throw new RequiredPropertyIsNullException(nameof(tenant));
        }
        
        var idPTenant = await _idPTenantRepository.GetIdPTenantByIdAsync(tenant.IdPTenantId);
        // This covers both a missing identity-provider tenant record and a record whose TenantId
        // is null.
        if (idPTenant?.TenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPTenant));
        }
        
        return idPTenant.TenantId.ToString();
    }
}
