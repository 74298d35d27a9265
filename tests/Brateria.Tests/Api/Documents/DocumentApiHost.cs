/*
 * Starts ProcessingServerApp on a loopback port chosen by the OS, then the API through
 * ApiHost.CreateBuilder and ApiHost.StartAsync with its processing base URL pointed at that app.
 * InitializeAsync then signs in a fresh user: it gets a bearer token with the API key, marks the
 * user global administrator in the database, and over the API makes a virtual tenant, tenant roles
 * for the user, the global unpack workflow if none exists, an anonymize workflow and a dossier.
 * Every later request from the send helpers reuses that token and Client. ReadAsync is the shared
 * success check and JSON parse, and DisposeAsync stops both apps and deletes the temporary folder.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Stubs.ProcessingServer;

namespace Brateria.Tests.Api.Documents;

/// <summary>
/// The API host behind its licence check (as ApiHost builds it) with the processing-system stand-in on a
/// loopback port, and a signed-in tenant administrator who made, over the API, a virtual tenant with an
/// anonymize workflow and an empty dossier. The unpack workflow is global: it is made only when none exists.
/// </summary>
public sealed class DocumentApiHost : IAsyncLifetime
{
    /// <summary>
    /// Each fixture gets its own folder, because the GUID is written without hyphens. CreateBuilder
    /// makes its "files" and "systemfiles" subfolders, and DisposeAsync deletes the whole tree.
    /// </summary>
    private readonly string _filesFolder = Path.Combine(Path.GetTempPath(), "api-documents-" + Guid.NewGuid().ToString("N"));
    private WebApplication? _app;
    private WebApplication? _processing;
    /// <summary>
    /// Set once during sign-in, and attached by SendRawAsync to every user request that follows.
    /// </summary>
    private string _token = null!;

    public HttpClient Client { get; private set; } = null!;
    public IConfiguration Configuration => _app!.Configuration;
    public IServiceProvider Services => _app!.Services;
    /// <summary>
    /// Reads the ProcessStore from the processing app's own container, so tests can count what the
    /// API handed over. It only works after InitializeAsync has started that app.
    /// </summary>
    public ProcessStore Processes => _processing!.Services.GetRequiredService<ProcessStore>();
    public Guid VirtualTenantId { get; private set; }
    public int DossierId { get; private set; }
    public Guid WorkflowId { get; private set; }
    public string UserName { get; private set; } = null!;
    public string IdentityProviderTenantId { get; private set; } = null!;
    /// <summary>
    /// The same "files" subfolder that CreateBuilder gives the API as FileStorageFilesRoot, so
    /// tests can read the stored uploads from disk.
    /// </summary>
    public string FilesRoot => Path.Combine(_filesFolder, "files");

    public async Task InitializeAsync()
    {
        // Port 0 makes the OS pick a free port; the bound address is read back from
        // _processing.Urls once the app has started.
        _processing = ProcessingServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        await _processing.StartAsync();

        // The API needs a concrete port before it starts, because CreateBuilder writes the URL
        // into the Kestrel endpoint and DownstreamApi settings.
        var url = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var builder = ApiHost.CreateBuilder(url, _filesFolder);
        // This is added after CreateBuilder's in-memory collection, so it wins over that
        // collection's unused loopback value and points the API at the started processing app.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["Enterprise:ProcessReprocessing:BaseUrl"] = _processing.Urls.First() });
        builder.WebHost.UseUrls(url);
        _app = await ApiHost.StartAsync(builder);
        Client = new HttpClient { BaseAddress = new Uri(url) };

        // Must run after the API has started, because every step is an HTTP call or a database
        // update against it.
        await SignInWithTenantAndDossierAsync();
    }

    private async Task SignInWithTenantAndDossierAsync()
    {
        // The id and the name are taken at the same index (0) of their semicolon lists, so they
        // belong to the same seeded tenant.
        var seededTenantId = Configuration["Authentication:Configuration:AllowedTenantIds"]!.Split(';')[0];
        var seededTenantName = Configuration["Authentication:Configuration:AllowedTenantNames"]!.Split(';')[0];
        // A new GUID per fixture keeps the user, user name and tenant name distinct in the shared
        // database. For example, the first 8 characters "3f2a9c1d" give the user name
        // "docs-3f2a9c1d".
        var userId = Guid.NewGuid().ToString();
        UserName = "docs-" + userId[..8];
        IdentityProviderTenantId = seededTenantId;
        // AcquireToken is authorised by the X-API-key header rather than a bearer token, and its
        // fields are wrapped in a Request object.
        var tokenRequest = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/AcquireToken")
        {
            Content = JsonContent.Create(new { Request = new { IdentityProviderTenantId = seededTenantId, UserUniqueIdentifier = userId, UserName, Groups = Array.Empty<string>() } })
        };
        tokenRequest.Headers.Add("X-API-key", Configuration["ApiKey"]);
        // ReadAsync fails the fixture if the token request does not succeed.
        _token = (await ReadAsync(await Client.SendAsync(tokenRequest))).GetProperty("bearerToken").GetString()!;

        // The response carries idPUserId, which the tenant-user request below needs.
        var loginAccount = await SendAsync(HttpMethod.Post, "api/users/v1/user/CreateSignedInUserLoginAccount", new { });
        // Must come after the login account exists: MarkGlobalAdminAsync asserts that exactly one
        // row was updated.
        await ApiHost.MarkGlobalAdminAsync(Configuration, userId);

        var idPTenants = await SendAsync(HttpMethod.Get, "api/users/v1/idPTenant/GetAll");
        // Single fails unless exactly one identity-provider tenant carries the seeded name.
        var idPTenantId = idPTenants.EnumerateArray().Single(t => t.GetProperty("idPTenantName").GetString() == seededTenantName).GetProperty("id").GetGuid();
        // The tenant name reuses the user's 8-character prefix, so each fixture's tenant is
        // distinct.
        var tenant = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/tenant", new { tenant = new { idPTenantId, tenantName = "Docs " + userId[..8] } });
        VirtualTenantId = tenant.GetProperty("externalTenantId").GetGuid();
        // Links the login account to the new virtual tenant with all three tenant roles and no
        // read-only flag.
        await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/user", new
        {
            user = new
            {
                idPUserId = loginAccount.GetProperty("idPUserId").GetGuid(),
                externalTenantId = VirtualTenantId,
                isTenantAdministrator = true,
                isTenantCoordinator = true,
                isTenantHandler = true,
                isReadOnly = false
            }
        });

        // Passes SendRawAsync rather than SendAsync, so the helper can see a failing GET without
        // ReadAsync's success assertion stopping the fixture.
        await ApiHost.EnsureUnpackWorkflowAsync(SendRawAsync);

        var workflow = await SendAsync(HttpMethod.Post, "api/settings/v1/workflow/anonymize", new { workflow = new { name = "Anonimiseren", projectId = 1, workflowId = 2, accountId = 3, tenantId = VirtualTenantId } });
        WorkflowId = workflow.GetProperty("id").GetGuid();
        // The deadline is three months after today's date.
        var dossier = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier", new
        {
            dossier = new { dossierName = "Documenten", applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(3)), workflowId = WorkflowId }
        });
        DossierId = dossier.GetProperty("dossierId").GetInt32();
    }

    /// <summary>Uploads a file to the dossier (the host's unless named) as the portal does and returns the new document's id.</summary>
    public async Task<Guid> UploadAsync(string fileName, byte[] content, int? dossierId = null)
    {
        // A null dossierId means the fixture's dossier. The content type is always
        // application/octet-stream, whatever the file name.
        using var form = ApiHost.UploadForm(dossierId ?? DossierId, fileName, content, "application/octet-stream");
        return (await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document", form)).GetProperty("documentId").GetGuid();
    }

    /// <summary>The dossier's documents as the document page asks for them (pages count from 0).</summary>
    public async Task<JsonElement[]> DocumentsAsync(string query = "")
    {
        // query is appended verbatim, so it must start with "&": "&states=3" gives
        // "...&pageSize=100&states=3". Only the first 100 documents are returned.
        var result = await SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/GetByDossierId?dossierId={DossierId}&page=0&pageSize=100{query}");
        return result.GetProperty("documents").EnumerateArray().ToArray();
    }

    /// <summary>A database value of one document row.</summary>
    public Task<object?> DocumentColumnAsync(Guid documentId, string column) =>
        ApiHost.ScalarAsync(Configuration, $"SELECT \"{column}\" FROM \"Dossiers\".\"Document\" WHERE \"Id\" = @id", ("id", documentId));

    /// <summary>Sends a request as the signed-in user and returns the JSON answer (or an empty object).</summary>
    public async Task<JsonElement> SendAsync(HttpMethod method, string path, object? body = null)
    {
        // The response is disposed after reading; ReadAsync clones the root element, so the result
        // stays usable.
        using var response = await SendRawAsync(method, path, body);
        return await ReadAsync(response);
    }

    /// <summary>
    /// Sends as the signed-in user without checking the status, so tests can assert on refusals and
    /// raw file bodies.
    /// </summary>
    public Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string path, object? body = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = Content(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return Client.SendAsync(request);
    }

    /// <summary>Sends a request as the processing system does: the API key and no user token.</summary>
    public Task<HttpResponseMessage> SendAsProcessingSystemAsync(HttpMethod method, string path, object body, bool withApiKey = true)
    {
        // Without withApiKey the request carries no credentials at all, neither key nor token.
        var request = new HttpRequestMessage(method, path) { Content = Content(body) };
        if (withApiKey)
        {
            request.Headers.Add("X-API-key", Configuration["ApiKey"]);
        }

        return Client.SendAsync(request);
    }

    /// <summary>
    /// A null body sends no content, HttpContent such as a multipart form is sent as it is, and any
    /// other object is serialised to JSON.
    /// </summary>
    private static HttpContent? Content(object? body) => body switch { null => null, HttpContent content => content, _ => JsonContent.Create(body) };

    public static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // On failure the message shows the method, URI, numeric status and response body.
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage!.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {text}");
        // A blank body yields default(JsonElement), whose kind is Undefined, so calling
        // GetProperty on it throws. Clone detaches the element from the parsed document.
        return string.IsNullOrWhiteSpace(text) ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// Client?. and the null checks let disposal run even if InitializeAsync failed part-way. The
    /// folder is deleted last, after both apps have stopped.
    /// </summary>
    public async Task DisposeAsync()
    {
        Client?.Dispose();
        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        if (_processing != null)
        {
            await _processing.StopAsync();
            await _processing.DisposeAsync();
        }

        if (Directory.Exists(_filesFolder))
        {
            Directory.Delete(_filesFolder, recursive: true);
        }
    }
}
