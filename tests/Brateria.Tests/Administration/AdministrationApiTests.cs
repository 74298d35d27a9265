/*
 * Drives the administration endpoints end to end through the shared ApiHost and checks each result
 * twice: in the HTTP response body and straight in the PostgreSQL schemas through Scalar. Every
 * call goes through Login.Send with that login's bearer token, and Ok turns any non-success status
 * into a failed assertion and hands back the body text, so most checks are substring tests on raw
 * JSON. SignIn must run first, because CreateTenant, AddUser and TenantCommand read the
 * IdPTenantId and IdPUserId it fills in. All tests write to one database, so names and external
 * ids carry a GUID fragment to keep each run's rows apart.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Npgsql;
using Brateria.Tests.Api;
using DmTenant = Brateria.DossierManager.Contracts.V1.Tenant;
using DmUser = Brateria.DossierManager.Contracts.V1.User;
using UsersUser = Brateria.Users.Contracts.V1.User;
using UsersTenant = Brateria.Users.Contracts.V1.VirtualTenant;
using UsersIdP = Brateria.Users.Contracts.V1.IdPTenant;
using SettingsWorkflow = Brateria.Settings.Contracts.V1.Workflow;
using SettingsStatus = Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.Tests.Administration;

/// <summary>
/// The administration jobs through the API behind its licence check: IdP and virtual tenants, users
/// and roles, groups, the monitor, the current user, and a tenant's workflows and dossier statuses.
/// Each test signs in a fresh login of the seeded IdP tenant and, where the job asks it, makes it a
/// global admin in the database as an operator would.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class AdministrationApiTests(ApiHost host) : IClassFixture<ApiHost>
{
    [Fact]
    public async Task A_global_admin_creates_an_IdP_tenant_that_the_tenant_list_then_holds()
    {
        var admin = await SignIn(globalAdmin: true);
        // Eight hex characters of a fresh GUID keep the name unique across runs, so the Contains
        // check below can only match the tenant made by this test.
        var name = "Api IdP " + Guid.NewGuid().ToString("N")[..8];

        await Ok(admin.Send(HttpMethod.Post, "api/users/v1/idPTenant",
            new UsersIdP.Command.CreateIdPTenantCommand { IdPTenant = new UsersIdP.Dto.CreateIdPTenantRequestDto { Name = name, TenantId = Guid.NewGuid() } }));

        // GetAll is checked as raw text, so the test passes if the name appears anywhere in the
        // returned JSON.
        Assert.Contains(name, await Ok(admin.Send(HttpMethod.Get, "api/users/v1/idPTenant/GetAll")));
    }

    [Fact]
    public async Task A_virtual_tenant_is_made_in_Users_Files_and_Settings_and_renamed()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);

        // The tenant is created through the dossiermanager endpoint, yet these counts read the
        // Files and Settings schemas, which shows the create is carried into both. ExternalId
        // there holds the externalTenantId that CreateTenant returned, and count(*) comes back as
        // a long, hence 1L.
        Assert.Equal(1L, await Scalar("SELECT count(*) FROM \"Files\".\"Tenant\" WHERE \"ExternalId\" = @id", tenantId));
        Assert.Equal(1L, await Scalar("SELECT count(*) FROM \"Settings\".\"Tenant\" WHERE \"ExternalId\" = @id", tenantId));

        var newName = "Api renamed " + Guid.NewGuid().ToString("N")[..6];
        // IdpTenantId comes from SignIn's GetSignedInUser call; without that step it would still
        // be Guid.Empty.
        await Ok(admin.Send(HttpMethod.Patch, "api/users/v1/tenant/UpdateName", new UsersTenant.Command.UpdateVirtualTenantNameCommand
        {
            VirtualTenant = new UsersTenant.Dto.UpdateVirtualTenantNameRequestDto { VirtualTenantId = tenantId, IdpTenantId = admin.IdPTenantId, Name = newName }
        }));
        Assert.Contains(newName, await Ok(admin.Send(HttpMethod.Get, "api/users/v1/tenant/GetById?tenantId=" + tenantId)));
    }

    [Fact]
    public async Task A_user_put_in_a_tenant_gets_its_roles_changed_and_is_removed()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);
        var member = await SignIn(globalAdmin: false);

        // AddUser links the member's IdPUserId to the tenant, so it needs a member that has
        // already been through SignIn.
        var userId = await AddUser(admin, member, tenantId, handler: true);
        Assert.Contains(member.UserName, await Ok(admin.Send(HttpMethod.Get, "api/users/v1/tenant/Users?tenantId=" + tenantId)));
        // The same userId is looked up as ExternalId in Dossiers here and as Id in Users below, so
        // the test expects both schemas to store one and the same value.
        Assert.Equal(1L, await Scalar("SELECT count(*) FROM \"Dossiers\".\"User\" WHERE \"ExternalId\" = @id", userId));

        await Ok(admin.Send(HttpMethod.Patch, "api/users/v1/user/UpdateRoles", new UsersUser.Command.UpdateUserRolesCommand
        {
            User = new UsersUser.Dto.UpdateUserRolesRequestDto { UserId = userId, IsTenantAdministrator = false, IsTenantCoordinator = true, IsTenantHandler = false, IsReadOnly = false }
        }));
        // The role columns serve as boolean conditions, so the count is 1 only when coordinator
        // was set and handler was cleared in the same update.
        Assert.Equal(1L, await Scalar("SELECT count(*) FROM \"Users\".\"User\" WHERE \"Id\" = @id AND \"IsTenantCoordinator\" AND NOT \"IsTenantHandler\"", userId));

        await Ok(admin.Send(HttpMethod.Patch, "api/users/v1/user/RemoveUser", new UsersUser.Command.RemoveUserFromTenantCommand
        {
            User = new UsersUser.Dto.RemoveUserFromTenantRequestDto { UserId = userId }
        }));
        // Removal is checked only by the user name disappearing from the tenant's user list.
        Assert.DoesNotContain(member.UserName, await Ok(admin.Send(HttpMethod.Get, "api/users/v1/tenant/Users?tenantId=" + tenantId)));
    }

    [Fact]
    public async Task A_group_is_made_in_Users_and_Dossiers_listed_for_its_tenant_and_deleted()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);
        var externalId = "api-group-" + Guid.NewGuid().ToString("N")[..8];

        using var created = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Post, "api/dossiermanager/v1/group", new DmUser.Command.CreateGroupCommand
        {
            Group = new DmUser.Dto.CreateGroupRequestDto { Name = "Api groep", ExternalId = externalId, IdpTenantId = admin.IdPTenantId, VirtualTenantId = tenantId, IsTenantAdministrator = false, IsTenantCoordinator = false, IsTenantHandler = false, IsReadOnly = true }
        })));
        // The group id is read from the first property of the response object, whatever its name,
        // so this depends on the id being the first property written.
        var groupId = created.RootElement.EnumerateObject().First().Value.GetGuid();
        Assert.Equal(1L, await Scalar("SELECT count(*) FROM \"Dossiers\".\"Group\" WHERE \"ExternalId\" = @id", groupId));

        // The group is found through a user listing by virtual tenant and IdP tenant; its
        // externalId appearing there shows that this list holds groups as well as users.
        var listPath = $"api/users/v1/user/GetByVirtualTenantId?virtualTenantId={tenantId}&idpTenantId={admin.IdPTenantId}";
        Assert.Contains(externalId, await Ok(admin.Send(HttpMethod.Get, listPath)));

        await Ok(admin.Send(HttpMethod.Delete, "api/dossiermanager/v1/group", new DmUser.Command.DeleteGroupCommand { Group = new DmUser.Dto.DeleteGroupRequestDto { GroupId = groupId } }));
        Assert.DoesNotContain(externalId, await Ok(admin.Send(HttpMethod.Get, listPath)));
        // A count of 0 shows the row itself is gone, not merely left out of the listing above.
        Assert.Equal(0L, await Scalar("SELECT count(*) FROM \"Dossiers\".\"Group\" WHERE \"ExternalId\" = @id", groupId));
    }

    [Fact]
    public async Task The_monitor_answers_a_global_admin_who_is_also_a_tenant_member()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);
        // The admin is added to its own tenant as handler, which gives it the tenant membership
        // the test name asks for.
        await AddUser(admin, admin, tenantId, handler: true);

        // Lower-casing the body lets the check pass whether the property is written as "total" or
        // "Total".
        Assert.Contains("total", (await Ok(admin.Send(HttpMethod.Get, "api/dossiers/v1/document/monitorDocuments?page=0&pageSize=10"))).ToLowerInvariant());
        await Ok(admin.Send(HttpMethod.Get, "api/dossiers/v1/document/monitorFilters"));
    }

    [Fact]
    public async Task Switching_the_login_account_makes_the_other_tenant_current()
    {
        var admin = await SignIn(globalAdmin: true);
        var first = await CreateTenant(admin);
        var second = await CreateTenant(admin);
        await AddUser(admin, admin, first, handler: true);
        // Each AddUser gives the admin a separate login account per tenant; the id returned for
        // the second one is what SetCurrentLoginAccount takes as Id.
        var secondUser = await AddUser(admin, admin, second, handler: true);

        await Ok(admin.Send(HttpMethod.Patch, "api/users/v1/user/SetCurrentLoginAccount", new UsersUser.Command.SetUserLoginAccountCommand { Id = secondUser }));

        using var signedIn = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Get, "api/users/v1/user/GetSignedInUser")));
        // After the switch, GetSignedInUser must report both the second tenant and the second
        // account, not only one of them.
        Assert.Equal(second, signedIn.RootElement.GetProperty("externalTenantId").GetGuid());
        Assert.Equal(secondUser, signedIn.RootElement.GetProperty("externalUserId").GetGuid());
    }

    [Fact]
    public async Task Tenant_roles_come_from_the_database_so_a_login_reads_statuses_only_once_it_is_put_in_a_tenant()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);
        var member = await SignIn(globalAdmin: false);

        // Before AddUser the member has a token and a login account but no tenant role, so the
        // statuses read is answered 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await member.Send(HttpMethod.Get, "api/settings/v1/masterdata/dossieruserstatus")).StatusCode);
        // Creating a tenant is refused with 403 for a login that is not a global admin, even
        // though it names the admin's own IdP tenant.
        Assert.Equal(HttpStatusCode.Forbidden, (await member.Send(HttpMethod.Post, "api/dossiermanager/v1/tenant", TenantCommand(admin, "Api refused"))).StatusCode);

        await AddUser(admin, member, tenantId, handler: true);
        // Once the member is in the tenant, the same request succeeds and its body holds the
        // status text "Nieuw".
        Assert.Contains("Nieuw", await Ok(member.Send(HttpMethod.Get, "api/settings/v1/masterdata/dossieruserstatus")));
    }

    [Fact]
    public async Task Workflows_of_a_tenant_are_added_listed_and_removed_and_a_short_name_is_refused()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);

        // The anonymize response is kept open so that its id can be read further down for the
        // delete.
        using var anonymize = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Post, "api/settings/v1/workflow/anonymize", new SettingsWorkflow.Command.CreateAnonymizeWorkflowCommand
        {
            Workflow = new SettingsWorkflow.Dto.CreateAnonymizeWorkflowRequestDto { Name = "Api anonimiseren", ProjectId = 1, WorkflowId = 2, AccountId = 3, TenantId = tenantId }
        })));
        await Ok(admin.Send(HttpMethod.Post, "api/settings/v1/workflow/exportdossier", new SettingsWorkflow.Command.CreateExportWorkflowCommand
        {
            Workflow = new SettingsWorkflow.Dto.CreateExportWorkflowRequestDto { Name = "Api exporteren", ProjectId = 4, WorkflowId = 5, AccountId = 6, TenantId = tenantId }
        }));
        Assert.Contains("Api anonimiseren", await Ok(admin.Send(HttpMethod.Get, "api/settings/v1/workflow/anonymize?tenantId=" + tenantId)));
        Assert.Contains("Api exporteren", await Ok(admin.Send(HttpMethod.Get, "api/settings/v1/workflow/exportdossier?tenantId=" + tenantId)));

        // A three-letter name is answered 400; the length limit itself is set by the endpoint's
        // validation, not here.
        var refused = await admin.Send(HttpMethod.Post, "api/settings/v1/workflow/anonymize", new SettingsWorkflow.Command.CreateAnonymizeWorkflowCommand
        {
            Workflow = new SettingsWorkflow.Dto.CreateAnonymizeWorkflowRequestDto { Name = "Api", ProjectId = 1, WorkflowId = 2, AccountId = 3, TenantId = tenantId }
        });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        var workflowId = anonymize.RootElement.GetProperty("id").GetGuid();
        await Ok(admin.Send(HttpMethod.Delete, "api/settings/v1/workflow/anonymize", new SettingsWorkflow.Command.DeleteAnonymizeWorkflowCommand
        {
            Workflow = new SettingsWorkflow.Dto.DeleteAnonymizeWorkflowRequestDto { WorkflowId = workflowId }
        }));
        var left = await Ok(admin.Send(HttpMethod.Get, "api/settings/v1/workflow/anonymize?tenantId=" + tenantId));
        Assert.DoesNotContain("Api anonimiseren", left);
        // The quotes around Api make this match only a workflow named exactly "Api", so it cannot
        // hit "Api exporteren" and confirms that the refused workflow was never stored.
        Assert.DoesNotContain("\"Api\"", left);
    }

    [Fact]
    public async Task Dossier_statuses_of_a_tenant_are_added_renamed_and_removed()
    {
        var admin = await SignIn(globalAdmin: true);
        var tenantId = await CreateTenant(admin);
        // The admin is added to the tenant, matching the membership the statuses endpoint asked
        // for in the roles test.
        await AddUser(admin, admin, tenantId, handler: true);
        var path = "api/settings/v1/masterdata/dossieruserstatus?virtualTenantId=" + tenantId;

        await Ok(admin.Send(HttpMethod.Post, "api/settings/v1/masterdata/dossieruserstatus", new SettingsStatus.CreateDossierUserStatusCommand
        {
            Value = "Api wacht", DisplayType = DisplayType.Warning, WithDate = true, IsActive = true, VirtualTenantId = tenantId
        }));
        using var statuses = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Get, path)));
        // Single throws when no status or more than one status is named "Api wacht", so a
        // duplicate create would fail the test here.
        var created = statuses.RootElement.EnumerateArray().Single(s => s.GetProperty("value").GetString() == "Api wacht");
        Assert.True(created.GetProperty("withDate").GetBoolean());

        var key = created.GetProperty("key").GetGuid();
        // The listing exposes only the status's Key, but update and delete take the row Id, so the
        // Id is looked up by Key in Settings.Masterdata; the cast fails if no row matches.
        var id = (Guid)(await Scalar("SELECT \"Id\" FROM \"Settings\".\"Masterdata\" WHERE \"Key\" = @id", key))!;
        await Ok(admin.Send(HttpMethod.Patch, "api/settings/v1/masterdata/dossieruserstatus", new SettingsStatus.UpdateDossierUserStatusCommand
        {
            Id = id, Value = "Api wacht lang", DisplayType = DisplayType.Warning, WithDate = true, IsActive = true, VirtualTenantId = tenantId
        }));
        Assert.Contains("Api wacht lang", await Ok(admin.Send(HttpMethod.Get, path)));

        await Ok(admin.Send(HttpMethod.Delete, "api/settings/v1/masterdata/dossieruserstatus", new SettingsStatus.DeleteDossierUserStatusCommand
        {
            UserStatus = new Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto.DeleteDossierUserStatusRequestDto { Id = id }
        }));
        // "Api wacht" is a prefix of "Api wacht lang", so this one check also shows the renamed
        // value is gone.
        Assert.DoesNotContain("Api wacht", await Ok(admin.Send(HttpMethod.Get, path)));
    }

    /// <summary>
    /// Every login shares the fixture's single HttpClient and carries its own token.
    /// </summary>
    private sealed record Login(HttpClient Client, string Token, string UserName, Guid IdPUserId, Guid IdPTenantId)
    {
        public Task<HttpResponseMessage> Send(HttpMethod method, string path, object? body = null)
        {
            var request = new HttpRequestMessage(method, path);
            // Passing the runtime type serializes the body as its actual command or anonymous type
            // rather than as plain object.
            if (body != null) request.Content = JsonContent.Create(body, body.GetType());
            // The token is set on each request, not as a default header of the shared client, so
            // logins used side by side in one test do not overwrite one another.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            return Client.SendAsync(request);
        }
    }

    private static async Task<string> Ok(Task<HttpResponseMessage> call)
    {
        var response = await call;
        // The body is read before the assertion so that a failure message shows the status code,
        // the request URI and the server's answer.
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {response.RequestMessage?.RequestUri}: {body}");
        return body;
    }

    /// <summary>A new login of the seeded IdP tenant with its login account made.</summary>
    private async Task<Login> SignIn(bool globalAdmin)
    {
        // The full GUID string is the user's unique identifier at the IdP, and its first eight
        // characters go into the user name; both differ for every call.
        var uniqueId = Guid.NewGuid().ToString();
        var userName = "admin-test-" + uniqueId[..8] + "@example.test";
        var tokenRequest = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/AcquireToken")
        {
            Content = JsonContent.Create(new { Request = new { IdentityProviderTenantId = host.SeededTenantId, UserUniqueIdentifier = uniqueId, UserName = userName, Groups = Array.Empty<string>() } })
        };
        // AcquireToken is authorised by the API key from configuration, not by a bearer token,
        // since no token exists yet.
        tokenRequest.Headers.Add("X-API-key", host.Configuration["ApiKey"]);
        using var token = JsonDocument.Parse(await Ok(host.Client.SendAsync(tokenRequest)));
        // The two ids start as Guid.Empty and are filled in below once the login account exists.
        var login = new Login(host.Client, token.RootElement.GetProperty("bearerToken").GetString()!, userName, Guid.Empty, Guid.Empty);

        // The login account has to exist before GetSignedInUser, which returns its
        // userLoginAccountId.
        await Ok(login.Send(HttpMethod.Post, "api/users/v1/user/CreateSignedInUserLoginAccount", new { }));
        if (globalAdmin)
        {
            // RETURNING 1 gives ExecuteScalar a value to return. No new token is taken after this,
            // so the admin calls that follow depend on the API reading the flag from the database
            // at request time.
            await Scalar("UPDATE \"Users\".\"IdPUser\" SET \"IsGlobalAdmin\" = true WHERE \"UserUniqueIdentifier\" = @id RETURNING 1", uniqueId);
        }

        using var signedIn = JsonDocument.Parse(await Ok(login.Send(HttpMethod.Get, "api/users/v1/user/GetSignedInUser")));
        // The with-expression keeps Client, Token and UserName and replaces only the two ids read
        // from the signed-in user.
        return login with
        {
            IdPUserId = signedIn.RootElement.GetProperty("userLoginAccountId").GetGuid(),
            IdPTenantId = signedIn.RootElement.GetProperty("idPTenantId").GetGuid()
        };
    }

    /// <summary>
    /// Shared by CreateTenant and by the roles test, which sends the same command from a login that
    /// is not an admin to get the 403.
    /// </summary>
    private static DmTenant.Command.CreateTenantCommand TenantCommand(Login admin, string name) => new()
    {
        Tenant = new DmTenant.Dto.CreateTenantRequestDto { IdPTenantId = admin.IdPTenantId, TenantName = name }
    };

    private static async Task<Guid> CreateTenant(Login admin)
    {
        var name = "Api tenant " + Guid.NewGuid().ToString("N")[..8];
        using var created = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Post, "api/dossiermanager/v1/tenant", TenantCommand(admin, name))));
        // externalTenantId is the virtual tenant id that the other endpoints and the ExternalId
        // columns in the schemas use.
        return created.RootElement.GetProperty("externalTenantId").GetGuid();
    }

    private static async Task<Guid> AddUser(Login admin, Login user, Guid tenantId, bool handler)
    {
        using var created = JsonDocument.Parse(await Ok(admin.Send(HttpMethod.Post, "api/dossiermanager/v1/user", new DmUser.Command.CreateUserCommand
        {
            User = new DmUser.Dto.CreateUserRequestDto { IdPUserId = user.IdPUserId, ExternalTenantId = tenantId, IsTenantHandler = handler, IsTenantAdministrator = false, IsTenantCoordinator = false, IsReadOnly = false }
        })));
        // externalUserId serves as the user's id in the Users endpoints and as ExternalId in
        // Dossiers.User.
        return created.RootElement.GetProperty("externalUserId").GetGuid();
    }

    private async Task<object?> Scalar(string sql, object id)
    {
        await using var connection = new NpgsqlConnection(host.Configuration["ConnectionStrings:DossierManager"]);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        command.Parameters.AddWithValue("id", id);
        return await command.ExecuteScalarAsync();
    }
}
