/*
 * Exercises the Users sign-in flow end to end, each test on a fresh UsersHost with its own
 * in-memory stores. Tests seed tenants, logins and user rows directly, set the caller's claims
 * with SignIn, then send commands and queries and read rows back. Together they fix which account
 * of a login is current: the first account created becomes current, switching moves the flag, and
 * removing the current account passes it only to another active account. The last test parses
 * acquired bearer tokens to check the user name and claims they carry.
 */
using System.IdentityModel.Tokens.Jwt;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.DbModel;

namespace Brateria.Tests.Users;

/// <summary>
/// Sign-in, current user and switching accounts (job A), through the Users handlers.
/// </summary>
public class SignInTests
{
    /// <summary>
    /// Carried by every principal and token request in this class; SeedTenants stores it as the
    /// IdPTenant's TenantId, so sign-in resolves to the seeded tenant. Sharing it across tests is
    /// harmless because each host gets its own in-memory database.
    /// </summary>
    private static readonly Guid IdPTenantId = Guid.NewGuid();

    /// <summary>
    /// The IdPTenant gets its own row Id, distinct from the TenantId that claims carry; the virtual
    /// tenants point at the row Id.
    /// </summary>
    private static async Task<(IdPTenant idp, VirtualTenant alpha, VirtualTenant beta)> SeedTenants(UsersHost host)
    {
        var idp = new IdPTenant { Id = Guid.NewGuid(), TenantId = IdPTenantId, Name = "Contoso" };
        // Beta is stored first, so the tenant-name order below is not the insertion order.
        var beta = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Beta" };
        var alpha = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Alpha" };
        await host.Seed(c => { c.IdPTenants.Add(idp); c.VirtualTenants.Add(beta); c.VirtualTenants.Add(alpha); });
        return (idp, alpha, beta);
    }

    /// <summary>
    /// FromSystem create command for one login in one virtual tenant. The flag picks disjoint
    /// roles: true gives administrator without handler, false gives handler only, which lets later
    /// assertions tell the two accounts apart.
    /// </summary>
    private static CreateUserCommand SystemUser(Guid idPUserId, Guid virtualTenantId, bool administrator) => new()
    {
        User = new CreateUserRequestDto
        {
            IdPUserId = idPUserId, ExternalTenantId = virtualTenantId, FromSystem = true,
            IsTenantAdministrator = administrator, IsTenantCoordinator = false, IsTenantHandler = !administrator, IsReadOnly = false
        }
    };

    [Fact]
    public async Task First_account_becomes_current_and_switching_moves_the_login_to_the_other_tenant()
    {
        using var host = new UsersHost();
        var (_, alpha, beta) = await SeedTenants(host);
        // The principal has no VirtualTenantId or UserExternalId claim, so only the IdP tenant id
        // and unique identifier identify the caller.
        host.SignIn(UsersHost.Principal(IdPTenantId, "uid-anna", "anna"));

        // Before any login row exists the query yields null rather than throwing.
        Assert.Null(await host.Send(new GetSignedInUserQuery()));

        var login = await host.Send(new CreateSignedInIdPUserCommand());
        // Signing in again finds the stored login instead of creating a second one.
        Assert.Equal(login.IdPUserId, (await host.Send(new CreateSignedInIdPUserCommand())).IdPUserId);

        // Beta is created first, and the assertions below expect that first account to be the
        // login's current one.
        var inBeta = await host.Send(SystemUser(login.IdPUserId!.Value, beta.Id, administrator: true));
        var inAlpha = await host.Send(SystemUser(login.IdPUserId.Value, alpha.Id, administrator: false));

        var signedIn = await host.Send(new GetSignedInUserQuery());
        Assert.Equal(inBeta.UserId, signedIn.ExternalUserId);
        Assert.Equal(beta.Id, signedIn.ExternalTenantId);
        Assert.True(signedIn.IsTenantAdministrator);

        // Switching takes the user row id, not the login id.
        await host.Send(new SetUserLoginAccountCommand { Id = inAlpha.UserId });

        signedIn = await host.Send(new GetSignedInUserQuery());
        Assert.Equal(inAlpha.UserId, signedIn.ExternalUserId);
        Assert.False(signedIn.IsTenantAdministrator);
        Assert.True(signedIn.IsTenantHandler);

        var accounts = await host.Send(new GetUsersByIdpUserQuery());
        // The list is ordered by tenant name, Alpha before Beta, although Beta was stored and
        // created first; each entry carries the login's user name.
        Assert.Equal(new[] { "Alpha", "Beta" }, accounts.Users!.Select(u => u.VirtualTenant!.TenantName));
        Assert.All(accounts.Users!, u => Assert.Equal("anna", u.UserName));
    }

    [Fact]
    public async Task Signing_in_to_an_unknown_identity_provider_tenant_is_refused_with_its_id()
    {
        using var host = new UsersHost();
        var unknown = Guid.NewGuid();
        host.SignIn(UsersHost.Principal(unknown, "uid-anna", "anna"));

        // No IdPTenant row has this TenantId, so the command throws, and the message must contain
        // the unknown id.
        var error = await Assert.ThrowsAsync<NotSupportedException>(() => host.Send(new CreateSignedInIdPUserCommand()));

        Assert.Equal($"Tenant with id {unknown} does not exist", error.Message);
        // The refused sign-in leaves no login row behind.
        Assert.Equal(0, await host.Read(c => c.IdPUsers.Count()));
    }

    [Fact]
    public async Task Creating_a_user_again_in_the_same_tenant_reactivates_the_row_with_the_new_roles()
    {
        using var host = new UsersHost();
        var (idp, alpha, _) = await SeedTenants(host);
        var login = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "anna", UserUniqueIdentifier = "uid-anna" };
        // A deactivated account in Alpha with the handler role, as an earlier removal would leave
        // it.
        var removed = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = alpha.Id, IsActive = false, IsTenantHandler = true };
        await host.Seed(c => { c.IdPUsers.Add(login); c.Users.Add(removed); });

        // Creating the same login in the same tenant reuses this row: the returned id is the old
        // one, the row is active again, its roles are replaced (administrator on, handler off) and
        // it becomes current.
        var created = await host.Send(SystemUser(login.Id, alpha.Id, administrator: true));

        Assert.Equal(removed.Id, created.UserId);
        // Single proves that no second row was added.
        var user = await host.Read(c => c.Users.Single());
        Assert.True(user.IsActive);
        Assert.True(user.IsTenantAdministrator);
        Assert.False(user.IsTenantHandler);
        Assert.True(user.IsCurrentUserForLoginAccount);
    }

    [Fact]
    public async Task Removing_the_current_account_deactivates_it_and_makes_another_account_of_the_login_current()
    {
        using var host = new UsersHost();
        var (idp, alpha, beta) = await SeedTenants(host);
        var login = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "anna", UserUniqueIdentifier = "uid-anna" };
        var inAlpha = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = alpha.Id, IsActive = true, IsCurrentUserForLoginAccount = true, IsTenantHandler = true };
        var inBeta = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = beta.Id, IsActive = true, IsTenantHandler = true };
        await host.Seed(c => { c.IdPUsers.Add(login); c.Users.AddRange(inAlpha, inBeta); });
        // The caller is another principal working in Alpha; the command removes the target user by
        // id, not the caller.
        host.SignIn(UsersHost.Principal(IdPTenantId, "uid-admin", "admin", alpha.Id, Guid.NewGuid()));

        await host.Send(new RemoveUserFromTenantCommand { User = new RemoveUserFromTenantRequestDto { UserId = inAlpha.Id } });

        var users = await host.Read(c => c.Users.ToDictionary(u => u.Id));
        Assert.False(users[inAlpha.Id].IsActive);
        Assert.False(users[inAlpha.Id].IsCurrentUserForLoginAccount);
        Assert.True(users[inBeta.Id].IsCurrentUserForLoginAccount);
        // The deactivated account no longer appears in Alpha's user list.
        Assert.Empty(await host.Send(new GetUsersFromVirtualTenantQuery { TenantId = alpha.Id }));
    }

    [Fact]
    public async Task Removing_the_current_account_makes_no_deactivated_account_of_the_login_current()
    {
        using var host = new UsersHost();
        var (idp, alpha, beta) = await SeedTenants(host);
        var login = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "anna", UserUniqueIdentifier = "uid-anna" };
        var inAlpha = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = alpha.Id, IsActive = true, IsCurrentUserForLoginAccount = true, IsTenantHandler = true };
        // The only other account of the login is inactive, so it must not inherit the current
        // flag.
        var removedFromBeta = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = beta.Id, IsActive = false, IsTenantHandler = true };
        await host.Seed(c => { c.IdPUsers.Add(login); c.Users.AddRange(inAlpha, removedFromBeta); });
        host.SignIn(UsersHost.Principal(IdPTenantId, "uid-admin", "admin", alpha.Id, Guid.NewGuid()));

        await host.Send(new RemoveUserFromTenantCommand { User = new RemoveUserFromTenantRequestDto { UserId = inAlpha.Id } });

        // After the removal no row of the login is current at all.
        Assert.Empty(await host.Read(c => c.Users.Where(u => u.IsCurrentUserForLoginAccount).ToList()));
    }

    [Fact]
    public async Task A_token_carries_the_stored_name_of_a_known_login_and_the_requested_name_otherwise()
    {
        using var host = new UsersHost();
        var (idp, _, _) = await SeedTenants(host);
        // This login's stored name differs from the name each token request asks for.
        await host.Seed(c => c.IdPUsers.Add(new IdPUser { IdPTenantId = idp.Id, UserName = "anna.stored", UserUniqueIdentifier = "uid-anna" }));

        // Sends a token request with fixed name and groups, then only parses the returned JWT;
        // ReadJwtToken does not validate the signature.
        async Task<JwtSecurityToken> Acquire(string uniqueIdentifier) => new JwtSecurityTokenHandler().ReadJwtToken(
            (await host.Send(new AcquireTokenCommand
            {
                Request = new AcquireTokenRequest { IdentityProviderTenantId = IdPTenantId, UserUniqueIdentifier = uniqueIdentifier, UserName = "asked", Groups = ["g1"] }
            })).BearerToken);

        // This identifier matches the seeded login; the next one has no row, so its token keeps
        // the requested name.
        var known = await Acquire("uid-anna");
        var unknown = await Acquire("uid-new");

        Assert.Equal("anna.stored", known.Claims.Single(c => c.Type == "UserName").Value);
        Assert.Equal("asked", unknown.Claims.Single(c => c.Type == "UserName").Value);
        // These claim types are the names set in UsersHost's ClaimsMapping.
        Assert.Equal(IdPTenantId.ToString(), known.Claims.Single(c => c.Type == "IdentityProviderTenantId").Value);
        Assert.Equal("g1", known.Claims.Single(c => c.Type == "Groups").Value);
    }
}
