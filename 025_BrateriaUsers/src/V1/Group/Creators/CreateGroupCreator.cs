/*
 * Turns a create-group request into a Group row for the users data layer. Every nullable field of
 * the request is checked first and its value unwrapped. A request lacking any role flag therefore
 * fails with RequiredPropertyIsNullException naming that field instead of defaulting.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Group.Dto;

namespace Brateria.Users.V1.Group.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="DbModel.Group"/> from a <see cref="CreateGroupRequestDto"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateGroupCreator : ICreator<CreateGroupRequestDto, DbModel.Group>
{
    /// <inheritdoc />
    public ValueTask<DbModel.Group> CreateAsync(CreateGroupRequestDto source)
    {
        // Checks stop at the first null, so a request missing both Name and IsReadOnly reports
        // Name.
        if (source.Name is null)
            throw new RequiredPropertyIsNullException(nameof(source.Name));

        if (source.ExternalId is null)
            throw new RequiredPropertyIsNullException(nameof(source.ExternalId));

        if (source.VirtualTenantId is null)
            throw new RequiredPropertyIsNullException(nameof(source.VirtualTenantId));

        if (source.IsTenantAdministrator is null)
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantAdministrator));

        if (source.IsTenantCoordinator is null)
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantCoordinator));

        if (source.IsTenantHandler is null)
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantHandler));

        if (source.IsReadOnly is null)
            throw new RequiredPropertyIsNullException(nameof(source.IsReadOnly));

        // IdPTenantId is read without .Value, so it is not nullable here and needs no check; the
        // other fields are unwrapped only after the checks above proved them set. Id is not set
        // here.
        return ValueTask.FromResult(new DbModel.Group
        {
            Name = source.Name,
            ExternalId = source.ExternalId,
            IdpTenantId = source.IdPTenantId,
            VirtualTenantId = source.VirtualTenantId.Value,
            IsTenantAdministrator = source.IsTenantAdministrator.Value,
            IsTenantCoordinator = source.IsTenantCoordinator.Value,
            IsTenantHandler = source.IsTenantHandler.Value,
            IsReadOnly = source.IsReadOnly.Value
        });
    }
}
