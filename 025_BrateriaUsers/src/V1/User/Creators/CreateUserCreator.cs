/*
 * Builds a new user entity from a create-user request after checking that each nullable field has
 * a value. The six checks run in a fixed order, and the first null field throws
 * RequiredPropertyIsNullException with that property's name. A request missing several fields
 * therefore reports only the first one. The result is wrapped in a completed ValueTask, since
 * nothing here is awaited.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.Users.V1.User.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="DbModel.User"/> from a <see cref="CreateUserRequestDto"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateUserCreator : ICreator<CreateUserRequestDto, DbModel.User>
{
    /// <inheritdoc />
    public ValueTask<DbModel.User> CreateAsync(CreateUserRequestDto source)
    {
        if (source.IdPUserId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IdPUserId));
        }

        if (source.ExternalTenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        if (source.IsTenantAdministrator == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantAdministrator));
        }

        if (source.IsTenantCoordinator == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantCoordinator));
        }

        if (source.IsTenantHandler == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsTenantHandler));
        }

        if (source.IsReadOnly == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsReadOnly));
        }

        // ExternalTenantId becomes VirtualTenantId. IsActive always starts true and
        // IsCurrentUserForLoginAccount always starts false, whatever the request says. No Id is
        // set here.
        return new ValueTask<DbModel.User>(new DbModel.User
        {
            IdPUserId = source.IdPUserId.Value,
            VirtualTenantId = source.ExternalTenantId.Value,
            IsCurrentUserForLoginAccount = false,
            IsTenantAdministrator = source.IsTenantAdministrator.Value,
            IsTenantCoordinator = source.IsTenantCoordinator.Value,
            IsTenantHandler = source.IsTenantHandler.Value,
            IsReadOnly = source.IsReadOnly.Value,
            IsActive = true
        });
    }
}
