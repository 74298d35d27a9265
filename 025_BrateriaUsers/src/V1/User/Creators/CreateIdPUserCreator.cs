using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.DbModel;
using Brateria.Users.Model;
using Brateria.Users.Repository;
using Brateria.Users.Resources;

namespace Brateria.Users.V1.User.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create an <see cref="IdPUser"/> from a <see cref="SignedInIdPUser"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateIdPUserCreator : ICreator<SignedInIdPUser, IdPUser>
{
    private readonly IIdPTenantRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateIdPUserCreator"/>
    /// </summary>
    /// <param name="repository">IdP Tenant repository instance</param>
    public CreateIdPUserCreator(IIdPTenantRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async ValueTask<IdPUser> CreateAsync(SignedInIdPUser source)
    {
        // An unknown IdP tenant id is rejected with NotSupportedException instead of creating an
        // orphaned user.
        var idpTenant = await _repository.GetIdPTenantByIdPTenantIdAsync(source.TenantId) ?? throw new NotSupportedException(ExceptionMessages.TenantWithIdDoesNotExist.FormatWith(source.TenantId));
        // New login accounts never start as global or IdP tenant admins; IdPTenantId holds the
        // tenant's key, not the external tenant id from the sign-in.
        return new IdPUser
        {
            IsGlobalAdmin = false,
            IsIdpTenantAdmin = false,
            IdPTenantId = idpTenant.Id,
            UserUniqueIdentifier = source.UserUniqueIdentifier,
            UserName = source.UserName
        };
    }
}
