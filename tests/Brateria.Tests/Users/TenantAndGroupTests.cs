/*
 * Covers the Users administration handlers for IdP tenants, virtual tenants, user lookup and
 * groups, each test on its own UsersHost. The tests fix the deduplication and lookup rules: one
 * IdP tenant per tenant id, virtual tenants only under a stored IdP tenant, user-id lookup limited
 * to active users of one tenant, and groups kept once per external id within a tenant, with
 * membership counted only through that tenant's accounts. Name and external-id lookups ignore
 * case, and user names also ignore surrounding spaces.
 */
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.Group.Command;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;
using Brateria.Users.Contracts.V1.IdPTenant.Command;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Contracts.V1.VirtualTenant.Command;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.DbModel;

namespace Brateria.Tests.Users;

/// <summary>
/// Administration of IdP tenants, virtual tenants, users and groups (jobs V, W, X, Y).
/// </summary>
public class TenantAndGroupTests
{
    [Fact]
    public async Task An_IdP_tenant_is_stored_once_per_tenant_id_and_virtual_tenants_need_a_stored_IdP_tenant()
    {
        using var host = new UsersHost();
        var tenantId = Guid.NewGuid();

        await host.Send(new CreateIdPTenantCommand { IdPTenant = new CreateIdPTenantRequestDto { Name = "Contoso", TenantId = tenantId } });
        // Same TenantId with a different name neither adds a row nor renames: the single tenant
        // keeps the first name.
        await host.Send(new CreateIdPTenantCommand { IdPTenant = new CreateIdPTenantRequestDto { Name = "Contoso again", TenantId = tenantId } });

        var idp = Assert.Single(await host.Send(new GetAllIdPTenantsQuery()));
        Assert.Equal("Contoso", idp.IdPTenantName);

        // A random IdPTenantId matches no stored row, and creation throws
        // RequiredPropertyIsNullException.
        await Assert.ThrowsAsync<RequiredPropertyIsNullException>(() => host.Send(new CreateVirtualTenantCommand
        {
            Tenant = new CreateVirtualTenantRequestDto { IdPTenantId = Guid.NewGuid(), TenantName = "Orphan" }
        }));

        // The request takes the stored row Id of the IdP tenant, not its TenantId.
        var created = await host.Send(new CreateVirtualTenantCommand { Tenant = new CreateVirtualTenantRequestDto { IdPTenantId = idp.Id, TenantName = "Alpha" } });
        var tenant = await host.Send(new GetVirtualTenantByIdQuery { TenantId = created.TenantId });

        Assert.Equal("Alpha", tenant.TenantName);
        // Deduplicate is true although the request never set it.
        Assert.True(tenant.Deduplicate);
        Assert.Equal(new Guid?[] { created.TenantId }, (await host.Send(new GetVirtualTenantsByIdPTenantIdQuery { IdPTenantId = idp.Id })).Select(t => t!.Id));
    }

    [Fact]
    public async Task User_ids_are_found_by_trimmed_case_insensitive_names_of_active_users_of_the_tenant_only()
    {
        using var host = new UsersHost();
        var idp = new IdPTenant { Id = Guid.NewGuid(), TenantId = Guid.NewGuid(), Name = "Contoso" };
        var alpha = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Alpha" };
        var beta = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Beta" };
        IdPUser Login(string name) => new() { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = name, UserUniqueIdentifier = "uid-" + name };
        // The logins cover each filter the query must apply: active in Alpha, inactive in Alpha,
        // active but in Beta, and a login named System active in Alpha.
        var anna = Login("Anna"); var bob = Login("bob"); var carl = Login("carl"); var system = Login("System");
        var annaInAlpha = new User { Id = Guid.NewGuid(), IdPUserId = anna.Id, VirtualTenantId = alpha.Id, IsActive = true };
        await host.Seed(c =>
        {
            c.IdPTenants.Add(idp); c.VirtualTenants.AddRange(alpha, beta); c.IdPUsers.AddRange(anna, bob, carl, system);
            c.Users.Add(annaInAlpha);
            c.Users.Add(new User { IdPUserId = bob.Id, VirtualTenantId = alpha.Id, IsActive = false });
            c.Users.Add(new User { IdPUserId = carl.Id, VirtualTenantId = beta.Id, IsActive = true });
            c.Users.Add(new User { IdPUserId = system.Id, VirtualTenantId = alpha.Id, IsActive = true });
        });

        // " Anna " and "ANNA" both match after trimming and case folding yet give one result; bob
        // is inactive, carl is in Beta, "SYSTEM" is excluded although active in Alpha, and the
        // blank name matches nothing.
        var found = await host.Send(new GetUserIdsByUserNamesAndVirtualTenantIdQuery
        {
            VirtualTenantId = alpha.Id,
            UserNames = [" Anna ", "ANNA", "bob", "carl", "SYSTEM", " "]
        });

        var match = Assert.Single(found);
        Assert.Equal(annaInAlpha.Id, match.UserId);
        // Compared ignoring case, so the test does not fix which spelling comes back.
        Assert.Equal("Anna", match.UserName, ignoreCase: true);
    }

    [Fact]
    public async Task A_group_is_kept_once_per_external_id_in_a_tenant_and_its_members_are_those_of_that_tenant()
    {
        using var host = new UsersHost();
        var idp = new IdPTenant { Id = Guid.NewGuid(), TenantId = Guid.NewGuid(), Name = "Contoso" };
        var alpha = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Alpha" };
        var beta = new VirtualTenant { Id = Guid.NewGuid(), IdPTenantId = idp.Id, Name = "Beta" };
        await host.Seed(c => { c.IdPTenants.Add(idp); c.VirtualTenants.AddRange(alpha, beta); });

        // Every group from this helper has the same name and tenant; only the external id and
        // coordinator flag vary.
        CreateGroupCommand Create(string externalId, bool coordinator) => new()
        {
            Group = new CreateGroupRequestDto
            {
                Name = "Team A", ExternalId = externalId, IdPTenantId = idp.Id, VirtualTenantId = alpha.Id,
                IsTenantAdministrator = false, IsTenantCoordinator = coordinator, IsTenantHandler = true, IsReadOnly = false
            }
        };

        var first = await host.Send(Create("Team-A", coordinator: false));
        // An external id differing only in case returns the same group id; the stored external id
        // and coordinator flag take the later values.
        var again = await host.Send(Create("team-a", coordinator: true));

        Assert.Equal(first.GroupId, again.GroupId);
        var group = await host.Send(new GetGroupByNameAndVirtualTenantIdQuery { ExternalId = "TEAM-A", VirtualTenantId = alpha.Id });
        Assert.Equal("team-a", group!.ExternalId);
        Assert.True(group.IsTenantCoordinator);
        // The same external id looked up in Beta finds nothing.
        Assert.Null(await host.Send(new GetGroupByNameAndVirtualTenantIdQuery { ExternalId = "team-a", VirtualTenantId = beta.Id }));

        // A member of the group who also has an account in another tenant counts only with the
        // account of the group's tenant.
        var anna = new IdPUser { Id = Guid.NewGuid(), IdPTenantId = idp.Id, UserName = "anna", UserUniqueIdentifier = "uid-anna" };
        var annaInAlpha = new User { Id = Guid.NewGuid(), IdPUserId = anna.Id, VirtualTenantId = alpha.Id, IsActive = true };
        await host.Seed(c =>
        {
            c.IdPUsers.Add(anna);
            c.Users.Add(annaInAlpha);
            c.Users.Add(new User { IdPUserId = anna.Id, VirtualTenantId = beta.Id, IsActive = true });
            // Membership is held on the login, not on a user row; the single stored group is the
            // one created above.
            anna.Groups.Add(c.Groups.Single());
        });

        // The group id returned at creation goes in as ExternalGroupId, and only the Alpha user
        // row of the member is returned.
        Assert.Equal(new[] { annaInAlpha.Id }, await host.Send(new GetUsersForGroupQuery { ExternalGroupId = first.GroupId!.Value }));

        await host.Send(new DeleteGroupCommand { Group = new DeleteGroupRequestDto { GroupId = first.GroupId.Value } });
        // After deletion Alpha lists no groups at all.
        Assert.Empty(await host.Send(new GetAllGroupsFromVirtualTenantQuery { VirtualTenantId = alpha.Id, IdpTenantId = idp.Id }));
    }
}
