/*
 * Builds a new tenant entity from a create-tenant request and rejects a request whose external
 * tenant id is null.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Tenant.Dto;
using Entity = Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.V1.Tenant.Creators;

[ScopedLifetime]
internal sealed class CreateTenantCreator : ICreator<CreateTenantRequestDto, Entity.Tenant>
{
    public ValueTask<Entity.Tenant> CreateAsync(CreateTenantRequestDto source)
    {
        if (source.ExternalTenantId is null)
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));

        // The result is ready at once, so it is wrapped in a completed ValueTask. Id stays 0, and
        // the handler uses the id the repository returns.
        return ValueTask.FromResult(new Entity.Tenant
        {
            Id = 0,
            ExternalId = source.ExternalTenantId.Value
        });
    }
}
