/*
 * Runs API tests against one ApiHost fixture that the class shares. One test walks the sign-in
 * path: the health check and Swagger document, a token got by API key, the login account it
 * creates, an account marked global administrator in the database, and two tenant reads. The other
 * tests check that the Swagger UI and Hangfire dashboard answer without a token, that a request
 * without the API key or a bearer token gets 401, and that the unaltered SetupBuilder throws.
 * AcquireToken and TokenRequest build the token call, whose body always names the first configured
 * tenant.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Brateria.DossierManager.Api.Extensions;

namespace Brateria.Tests.Api;

// Hangfire keeps one job storage for the process; the API host sets it, so tests that read it don't run beside these.
[Collection("Hangfire job storage")]
public sealed class ApiStartTests(ApiHost host) : IClassFixture<ApiHost>
{
    [Fact]
    public async Task Health_then_token_by_api_key_then_authorised_read_of_the_seeded_tenant()
    {
        var health = await host.Client.GetAsync("/health");
        // The check is on a bool with the body as its message, so a failing run shows the health
        // report and not just the status code.
        Assert.True(health.StatusCode == HttpStatusCode.OK, await health.Content.ReadAsStringAsync());
        var swagger = await host.Client.GetAsync("/swagger/v1/swagger.json");
        Assert.Contains("api/users/v1/user/AcquireToken", await swagger.Content.ReadAsStringAsync());

        // A fresh GUID per run keeps the user unique in the shared database; the name takes its
        // first eight characters, e.g. "api-test-3f2a9c1e".
        var userId = Guid.NewGuid().ToString();
        var userName = "api-test-" + userId[..8];
        var token = await AcquireToken(userId, userName, host.Configuration["ApiKey"]!);

        // The first call with the token creates the signed-in user's login account.
        var create = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/CreateSignedInUserLoginAccount")
        {
            Content = JsonContent.Create(new { })
        };
        create.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var created = await host.Client.SendAsync(create);
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());

        // The tenant list is for global administrators only; there is no endpoint that makes one,
        // so the account is marked in the database as an operator would.
        await ApiHost.MarkGlobalAdminAsync(host.Configuration, userId);

        var read = new HttpRequestMessage(HttpMethod.Get, "api/users/v1/idPTenant/GetAll");
        read.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var tenants = await host.Client.SendAsync(read);
        var body = await tenants.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, tenants.StatusCode);
        using var list = JsonDocument.Parse(body);
        // Single fails when the seeded tenant name occurs zero times or more than once, so a
        // duplicated seed also breaks this test.
        var seeded = list.RootElement.EnumerateArray().Single(t => t.GetProperty("idPTenantName").GetString() == host.SeededTenantName);

        // The portal sends a GET's query object as a query string.
        var one = new HttpRequestMessage(HttpMethod.Get, "api/users/v1/idPTenant/GetById?idPTenantId=" + seeded.GetProperty("id").GetString());
        one.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var tenant = await host.Client.SendAsync(one);
        var tenantBody = await tenant.Content.ReadAsStringAsync();
        Assert.True(tenant.StatusCode == HttpStatusCode.OK, tenantBody);
        Assert.Contains(host.SeededTenantName, tenantBody);
    }

    [Fact]
    public async Task The_Swagger_UI_and_the_Hangfire_dashboard_answer_a_local_caller_without_a_token()
    {
        var ui = await host.Client.GetStringAsync("/swagger/index.js");
        Assert.Contains("\"url\":\"v1/swagger.json\"", ui);
        // CreateBuilder sets the client secret to a fresh GUID-based value, so its absence shows
        // the UI script carries none of the authentication settings.
        Assert.DoesNotContain(host.Configuration["Authentication:Configuration:ClientSecret"]!, ui);

        // The dashboard's default authorization lets local requests in; UseHangfireRecurringJobs scheduled these.
        var recurring = await host.Client.GetAsync("/hangfire/recurring");
        var page = await recurring.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, recurring.StatusCode);
        // Every named recurring job must appear on the page; Assert.All reports each missing name,
        // not only the first.
        Assert.All(new[] { "daily-task-job", "daily-dossier-deletion-job", "daily-export-cleanup-job", "minutely-empty-dossier-pending-notification-queue" },
            job => Assert.Contains(job, page));
    }

    [Fact]
    public async Task AcquireToken_without_the_api_key_is_refused()
    {
        // The body is a valid token request but carries no X-API-key header, so the 401 can only
        // come from the missing key.
        var response = await host.Client.PostAsJsonAsync("api/users/v1/user/AcquireToken", TokenRequest(Guid.NewGuid().ToString(), "nobody"));
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task A_controller_route_without_a_token_is_refused()
    {
        var response = await host.Client.GetAsync("api/users/v1/idPTenant/GetAll");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public void The_real_SetupBuilder_stops_at_the_licence_check()
    {
        var folder = Path.Combine(Path.GetTempPath(), "api-licence-" + Guid.NewGuid().ToString("N"));
        try
        {
            // The URL is only configuration here; nothing is started, and the builder only feeds
            // SetupBuilder.
            var builder = ApiHost.CreateBuilder("http://127.0.0.1:1", folder);
            StartupHelper.ConfigureSecrets(builder);
            var refusal = Assert.Throws<InvalidOperationException>(() => StartupHelper.SetupBuilder(builder));
            // The stack trace pins the refusal to the Aspose.Cells licence call, not to any other
            // InvalidOperationException raised during setup.
            Assert.Contains("Aspose.Cells.License.SetLicense", refusal.StackTrace);
        }
        finally
        {
            // CreateBuilder creates the files and systemfiles folders under this path, so it is
            // removed whichever assertion fails.
            Directory.Delete(folder, recursive: true);
        }
    }

    private async Task<string> AcquireToken(string userId, string userName, string apiKey)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/AcquireToken")
        {
            Content = JsonContent.Create(TokenRequest(userId, userName))
        };
        // The key goes in the X-API-key header; without it the same body is refused, as the test
        // above shows.
        request.Headers.Add("X-API-key", apiKey);
        var response = await host.Client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        using var json = JsonDocument.Parse(body);
        // The token property is matched case-insensitively, so either "bearerToken" or
        // "BearerToken" in the response works; the assertion below rejects a null or empty value.
        var token = json.RootElement.EnumerateObject().First(p => p.Name.Equals("bearerToken", StringComparison.OrdinalIgnoreCase)).Value.GetString();
        Assert.False(string.IsNullOrEmpty(token));
        return token!;
    }

    /// <summary>
    /// The fields are wrapped in a Request object; IdentityProviderTenantId is the first entry of
    /// the configured AllowedTenantIds list, and Groups is empty.
    /// </summary>
    private object TokenRequest(string userId, string userName) => new
    {
        Request = new
        {
            IdentityProviderTenantId = host.SeededTenantId,
            UserUniqueIdentifier = userId,
            UserName = userName,
            Groups = Array.Empty<string>()
        }
    };
}
