using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;

namespace Brateria.Users.V1.IdPTenant.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="GetIdPTenantResponseDto"/> from a <see cref="DbModel.IdPTenant"/>.
/// </summary>
[ScopedLifetime]
internal sealed class IdPTenantCreator : ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto>
{
    /// <inheritdoc />
    public ValueTask<GetIdPTenantResponseDto> CreateAsync(DbModel.IdPTenant source)
    {
        // Id is the record's own key, the value the IdP tenant lookups by id take.
        return ValueTask.FromResult(new GetIdPTenantResponseDto
        {
            Id = source.Id,
            IdPTenantName = source.Name
        });
    }
}
