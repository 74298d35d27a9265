using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;

namespace Brateria.Users.V1.IdPTenant.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="DbModel.IdPTenant"/> from a <see cref="CreateIdPTenantRequestDto"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateIdPTenantCreator : ICreator<CreateIdPTenantRequestDto, DbModel.IdPTenant>
{
    /// <inheritdoc />
    public ValueTask<DbModel.IdPTenant> CreateAsync(CreateIdPTenantRequestDto source)
    {
        if (source.Name is null)
            throw new RequiredPropertyIsNullException(nameof(source.Name));

        if (source.TenantId is null)
            throw new RequiredPropertyIsNullException(nameof(source.TenantId));

        return ValueTask.FromResult(new DbModel.IdPTenant
        {
            Name = source.Name,
            TenantId = source.TenantId.Value
        });
    }
}
