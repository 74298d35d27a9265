/*
 * Starts the API host with its Seq and processing settings pointed at two helper server processes
 * on free loopback ports. It then builds, over the API, a virtual tenant with an administrator, a
 * handler and an anonymize workflow. The builder is created before the processes start because
 * SeqServer.dll is launched with the Seq API key from the builder's configuration. Each Caller
 * carries its own bearer token, so tests choose per request who is speaking, while ExecuteAsync
 * and CountAsync go straight to the database. DisposeAsync stops the host, kills any helper
 * processes still running and deletes the temporary files folder.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Brateria.Tests.Api.DossierLifecycle;

/// <summary>
/// The API host behind its licence check (as ApiHost builds it) whose log events go to the Seq
/// stand-in and whose uploads go to the processing-system stand-in, each on a free loopback port, with a
/// virtual tenant made over the API: an administrator (all tenant roles, global administrator) with an
/// anonymize workflow (and the global unpack workflow when none exists), and a handler.
/// </summary>
public sealed class DossierLifecycleApiHost : IAsyncLifetime
{
    private readonly string _filesFolder = Path.Combine(Path.GetTempPath(), "api-lifecycle-" + Guid.NewGuid().ToString("N"));
    private WebApplication? _app;
    private Process? _seq;
    private Process? _processing;

    public HttpClient Client { get; private set; } = null!;
    public IServiceProvider Services => _app!.Services;
    public IConfiguration Configuration => _app!.Configuration;
    public Guid VirtualTenantId { get; private set; }
    public Guid WorkflowId { get; private set; }
    /// <summary>
    /// Takes the first entry of the semicolon-separated allowed tenant ids, the same IdP tenant
    /// whose name the setup looks up.
    /// </summary>
    public string SeededTenantId => Configuration["Authentication:Configuration:AllowedTenantIds"]!.Split(';')[0];
    /// <summary>
    /// Administrator and Handler are set during InitializeAsync; until then they hold null despite
    /// the non-nullable type.
    /// </summary>
    public Caller Administrator { get; private set; } = null!;
    public Caller Handler { get; private set; } = null!;

    /// <summary>A signed-in user: the bearer token, the IdP user name and the account id in the tenant.</summary>
    public sealed record Caller(string Token, string UserName, Guid UserId);

    public async Task InitializeAsync()
    {
        var seqUrl = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var processingUrl = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var url = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var builder = ApiHost.CreateBuilder(url, _filesFolder);
        // The Seq process receives the same API key token that the host's SeqSettings carry, so
        // the host's log events are accepted.
        _seq = await ApiHost.StartStandInAsync("SeqServer.dll", seqUrl, "--ApiKey", builder.Configuration["SeqSettings:ApiKeyToken"]!);
        _processing = await ApiHost.StartStandInAsync("ProcessingServer.dll", processingUrl);
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SeqSettings:Uri"] = seqUrl,
            ["Serilog:WriteTo:1:Args:serverUrl"] = seqUrl,
            ["Enterprise:ProcessReprocessing:BaseUrl"] = processingUrl
        });
        builder.WebHost.UseUrls(url);
        _app = await ApiHost.StartAsync(builder);
        Client = new HttpClient { BaseAddress = new Uri(url) };

        var (adminToken, adminName, adminIdPUser, adminIdentifier) = await SignInAsync("lifecycle-admin-");
        // The fourth tuple element, the user's unique identifier, is what marks the administrator
        // as global administrator.
        await ApiHost.MarkGlobalAdminAsync(Configuration, adminIdentifier);
        var idPTenants = await SendAsync(adminToken, HttpMethod.Get, "api/users/v1/idPTenant/GetAll");
        // Single throws unless exactly one IdP tenant carries the first allowed tenant name.
        var idPTenantId = idPTenants.EnumerateArray().Single(t => t.GetProperty("idPTenantName").GetString() == Configuration["Authentication:Configuration:AllowedTenantNames"]!.Split(';')[0]).GetProperty("id").GetGuid();
        // adminName[^8..] takes the last eight characters, which are the GUID's first eight
        // because the prefix comes before them.
        var tenant = await SendAsync(adminToken, HttpMethod.Post, "api/dossiermanager/v1/tenant", new { tenant = new { idPTenantId, tenantName = "Lifecycle " + adminName[^8..] } });
        VirtualTenantId = tenant.GetProperty("externalTenantId").GetGuid();
        // VirtualTenantId must already be set here, because AddToTenantAsync puts it in the user
        // body.
        Administrator = new Caller(adminToken, adminName, await AddToTenantAsync(adminToken, adminIdPUser, administrator: true));
        // The lambda adapts the caller-taking SendRawAsync to the delegate shape that
        // EnsureUnpackWorkflowAsync expects, so the check runs as the administrator.
        await ApiHost.EnsureUnpackWorkflowAsync((method, path, body) => SendRawAsync(Administrator, method, path, body));

        var (handlerToken, handlerName, handlerIdPUser, _) = await SignInAsync("lifecycle-handler-");
        // The handler is added with the administrator's token and is not made global
        // administrator.
        Handler = new Caller(handlerToken, handlerName, await AddToTenantAsync(adminToken, handlerIdPUser, administrator: false));

        var workflow = await SendAsync(adminToken, HttpMethod.Post, "api/settings/v1/workflow/anonymize", new { workflow = new { name = "Anonimiseren", projectId = 1, workflowId = 2, accountId = 3, tenantId = VirtualTenantId } });
        WorkflowId = workflow.GetProperty("id").GetGuid();
    }

    private async Task<(string Token, string UserName, Guid IdPUserId, string UserUniqueIdentifier)> SignInAsync(string prefix)
    {
        var userId = Guid.NewGuid().ToString();
        var userName = prefix + userId[..8];
        var request = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/AcquireToken")
        {
            Content = JsonContent.Create(new { Request = new { IdentityProviderTenantId = SeededTenantId, UserUniqueIdentifier = userId, UserName = userName, Groups = Array.Empty<string>() } })
        };
        request.Headers.Add("X-API-key", Configuration["ApiKey"]);
        var token = (await ReadAsync(await Client.SendAsync(request))).GetProperty("bearerToken").GetString()!;
        var account = await SendAsync(token, HttpMethod.Post, "api/users/v1/user/CreateSignedInUserLoginAccount", new { });
        // Returns the unique identifier last so the caller can pass it to MarkGlobalAdminAsync.
        return (token, userName, account.GetProperty("idPUserId").GetGuid(), userId);
    }

    private async Task<Guid> AddToTenantAsync(string adminToken, Guid idPUserId, bool administrator)
    {
        var user = await SendAsync(adminToken, HttpMethod.Post, "api/dossiermanager/v1/user", new
        {
            user = new { idPUserId, externalTenantId = VirtualTenantId, isTenantAdministrator = administrator, isTenantCoordinator = administrator, isTenantHandler = true, isReadOnly = false }
        });
        return user.GetProperty("externalUserId").GetGuid();
    }

    /// <summary>Sends a request as the caller and returns the JSON answer (or an empty element).</summary>
    public Task<JsonElement> SendAsync(Caller caller, HttpMethod method, string path, object? body = null) => SendAsync(caller.Token, method, path, body);

    /// <summary>
    /// The status is not asserted, so tests can inspect rejected requests. HttpContent bodies are
    /// sent as is, other non-null bodies as JSON.
    /// </summary>
    public async Task<HttpResponseMessage> SendRawAsync(Caller caller, HttpMethod method, string path, object? body = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = body as HttpContent ?? (body == null ? null : JsonContent.Create(body)) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", caller.Token);
        return await Client.SendAsync(request);
    }

    /// <summary>
    /// This token-based overload serializes every non-null body as JSON and asserts success through
    /// ReadAsync.
    /// </summary>
    private async Task<JsonElement> SendAsync(string token, HttpMethod method, string path, object? body = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await ReadAsync(await Client.SendAsync(request));
    }

    private static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage!.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {text}");
        // An empty body yields default(JsonElement); Clone keeps the element valid after the
        // parsed document is gone.
        return string.IsNullOrWhiteSpace(text) ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>Runs SQL with parameters on the shared database (operator steps such as letting a date pass).</summary>
    public Task ExecuteAsync(string sql, params (string Name, object Value)[] parameters) => ApiHost.ScalarAsync(Configuration, sql, parameters);

    /// <summary>Counts rows with SQL taking parameters on the shared database.</summary>
    public async Task<long> CountAsync(string sql, params (string Name, object Value)[] parameters) => (long)(await ApiHost.ScalarAsync(Configuration, sql, parameters))!;

    public async Task DisposeAsync()
    {
        Client?.Dispose();
        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        // Only processes still running are killed, with their child processes, and each kill is
        // awaited before the files folder is deleted.
        foreach (var standIn in new[] { _seq, _processing })
        {
            if (standIn is { HasExited: false })
            {
                standIn.Kill(entireProcessTree: true);
                await standIn.WaitForExitAsync();
            }
        }

        if (Directory.Exists(_filesFolder))
        {
            Directory.Delete(_filesFolder, recursive: true);
        }
    }
}
