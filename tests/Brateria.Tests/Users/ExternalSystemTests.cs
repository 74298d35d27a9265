/*
 * Exercises the Users service's external-system paths through UsersHost. One path builds claims
 * for a caller named by user name and identity-provider tenant, and the other returns the
 * identity-provider tenant id of the signed-in caller. Setup seeds one login with accounts in two
 * virtual tenants, so each test can see which account is chosen.
 */
using System.Security.Claims;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.DbModel;

namespace Brateria.Tests.Users;

/// <summary>
/// The claims an external system's call is given, and the identity-provider id sent to the
/// processing system.
/// </summary>
public class ExternalSystemTests
{
    /// <summary>
    /// Shared by every test in the class. It is the IdP tenant's TenantId, which queries and claims
    /// use, not its row Id.
    /// </summary>
    private static readonly Guid IdPTenantId = Guid.NewGuid();

    private static async Task<(UsersHost host, User current, User coordinator)> Setup()
    {
        var host = new UsersHost();
        var idp = new IdPTenant { Id = Guid.NewGuid(), TenantId = IdPTenantId, Name = "Contoso" };
        var alpha = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Alpha" };
        var beta = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Beta" };
        var login = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "robot", UserUniqueIdentifier = "uid-robot" };
        // Marked as the current account for the login, so it is chosen when no virtual tenant is
        // named.
        var current = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = alpha.Id, IsActive = true, IsCurrentUserForLoginAccount = true, IsTenantAdministrator = true };
        // The same login in the second tenant, holding only the coordinator role.
        var coordinator = new User { Id = Guid.NewGuid(), IdPUserId = login.Id, VirtualTenantId = beta.Id, IsActive = true, IsTenantCoordinator = true };
        await host.Seed(c => { c.IdPTenants.Add(idp); c.VirtualTenants.AddRange(alpha, beta); c.IdPUsers.Add(login); c.Users.AddRange(current, coordinator); });
        return (host, current, coordinator);
    }

    /// <summary>
    /// The groups are supplied by the caller and come back as claims. None are seeded in the
    /// database.
    /// </summary>
    private static GetUserClaimsByUsernameAndIdPTenantIdQuery Query(Guid? virtualTenantId) => new()
    {
        User = new GetUserClaimsByUsernameAndIdPTenantIdRequestDto
        {
            EXTSYS_Username = "robot", EXTSYS_IdPTenantId = IdPTenantId, EXTSYS_VirtualTenantId = virtualTenantId, EXTSYS_Groups = ["team-a"]
        }
    };

    [Fact]
    public async Task The_claims_are_those_of_the_account_in_the_named_virtual_tenant_or_else_of_the_current_account()
    {
        var (host, current, coordinator) = await Setup();
        using var _ = host;

        var inBeta = (await host.Send(Query(coordinator.VirtualTenantId))).Claims;
        var withoutTenant = (await host.Send(Query(null))).Claims;

        Assert.Equal(coordinator.Id.ToString(), inBeta.Single(c => c.Type == "UserExternalId").Value);
        Assert.Equal(coordinator.VirtualTenantId.ToString(), inBeta.Single(c => c.Type == "VirtualTenantId").Value);
        // Role claims come only from the chosen account's flags, so the other account's
        // administrator flag does not appear.
        Assert.Equal(new[] { "IsTenantCoordinator" }, inBeta.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value));
        Assert.Equal("uid-robot", inBeta.Single(c => c.Type == "UserUniqueIdentifier").Value);
        // The reported value is the IdP tenant's TenantId, the same id the query was made with.
        Assert.Equal(IdPTenantId.ToString(), inBeta.Single(c => c.Type == "IdentityProviderTenantId").Value);
        Assert.Equal("team-a", inBeta.Single(c => c.Type == "Groups").Value);

        Assert.Equal(current.Id.ToString(), withoutTenant.Single(c => c.Type == "UserExternalId").Value);
        Assert.Equal(new[] { "IsTenantAdministrator" }, withoutTenant.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value));
    }

    [Fact]
    public async Task An_unknown_user_name_gets_no_claims()
    {
        var (host, _, _) = await Setup();
        using var _h = host;
        var query = Query(null);
        query.User!.EXTSYS_Username = "nobody";

        // A user name with no login in that IdP tenant makes the query throw instead of returning
        // empty claims.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Send(query));
    }

    [Fact]
    public async Task The_IdP_id_is_the_identity_provider_tenant_of_the_callers_virtual_tenant()
    {
        var (host, _, coordinator) = await Setup();
        using var _ = host;

        // A principal carrying a virtual tenant and a user id resolves to that tenant's IdP
        // TenantId.
        host.SignIn(UsersHost.Principal(IdPTenantId, "uid-robot", "robot", coordinator.VirtualTenantId, coordinator.Id));
        Assert.Equal(IdPTenantId.ToString(), (await host.Send(new GetIdPIdQuery())).Id);

        // Without a virtual tenant in the principal, the id cannot be resolved and the query
        // throws.
        host.SignIn(UsersHost.Principal(IdPTenantId, "uid-robot", "robot"));
        await Assert.ThrowsAsync<RequiredPropertyIsNullException>(() => host.Send(new GetIdPIdQuery()));
    }
}
