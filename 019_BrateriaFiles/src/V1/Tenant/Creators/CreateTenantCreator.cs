using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.Tenant.Dto;
using Brateria.Files.DbModel;

namespace Brateria.Files.V1.Tenant.Creators;

[ScopedLifetime]
internal sealed class CreateTenantCreator : ICreator<CreateTenantRequestDto, DbModel.Tenant>
{
    /// <summary>
    /// Creates an instance of <see cref="DbModel.Tenant"/> with the data from the provided request dto.
    /// </summary>
    /// <param name="source">Source object.</param>
    /// <returns>New instance of <see cref="DbModel.Tenant"/>.</returns>
    public ValueTask<DbModel.Tenant> CreateAsync(CreateTenantRequestDto source)
    {
        // ExternalTenantId is the only required input.
        if (!source.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        // Id is left at 0. The handler reports the id returned by CreateTenantAsync, not this
        // value.
        return ValueTask.FromResult(new DbModel.Tenant
        {
            Id = 0,
            ExternalId = source.ExternalTenantId.Value
        });
    }
}
