/*
 * Starts two helper server processes (ElasticServer.dll and ProcessingServer.dll) and the API host
 * on free loopback ports. It then drives the API as a newly signed-in user to build a tenant, two
 * workflows, a dossier and three uploaded PDFs, and exposes their ids to tests. InitializeAsync
 * must run first: it points the host's configuration at the helper processes before StartAsync,
 * and it sets Client and the bearer token that SendAsync and SendRawAsync attach. Setup ends by
 * closing each upload's transaction with API-key requests. DisposeAsync takes things down in turn:
 * the HTTP clients, the host, the helper processes and then the temporary files folder.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Brateria.Tests.Api.DossierJobs;

/// <summary>
/// The API host behind its licence check (as ApiHost builds it) with the Elasticsearch stand-in on a
/// free loopback port, and a signed-in user who made, over the API, a virtual tenant with an anonymize
/// and an export workflow and a dossier exporting to it, holding three uploaded PDF documents.
/// </summary>
public sealed class DossierJobsApiHost : IAsyncLifetime
{
    /// <summary>
    /// A new GUID in the name gives each fixture instance its own folder under the temp path, and
    /// DisposeAsync deletes it recursively.
    /// </summary>
    private readonly string _filesFolder = Path.Combine(Path.GetTempPath(), "api-jobs-" + Guid.NewGuid().ToString("N"));
    private WebApplication? _app;
    private Process? _elastic;
    private Process? _processing;
    /// <summary>
    /// Set from the AcquireToken answer during setup; every request built by SendRawAsync carries
    /// it as the Bearer value.
    /// </summary>
    private string _token = null!;

    public HttpClient Client { get; private set; } = null!;
    public HttpClient Elastic { get; private set; } = null!;
    public HttpClient Processing { get; private set; } = null!;
    /// <summary>
    /// Reads through _app, so it works only after InitializeAsync has started the host.
    /// </summary>
    public IConfiguration Configuration => _app!.Configuration;
    public Guid VirtualTenantId { get; private set; }
    public Guid UserExternalId { get; private set; }
    public int DossierId { get; private set; }
    public Guid WorkflowId { get; private set; }
    public IReadOnlyList<Guid> DocumentIds { get; private set; } = [];
    public string FilesRoot => Path.Combine(_filesFolder, "files");

    public async Task InitializeAsync()
    {
        // Ports are chosen and both helper processes are started and awaited before the host
        // builder exists, so their addresses are known when the configuration is overridden below.
        var elasticUrl = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var processingUrl = $"http://127.0.0.1:{ApiHost.FreePort()}";
        _elastic = await ApiHost.StartStandInAsync("ElasticServer.dll", elasticUrl);
        _processing = await ApiHost.StartStandInAsync("ProcessingServer.dll", processingUrl);
        Elastic = new HttpClient { BaseAddress = new Uri(elasticUrl) };
        Processing = new HttpClient { BaseAddress = new Uri(processingUrl) };

        var url = $"http://127.0.0.1:{ApiHost.FreePort()}";
        var builder = ApiHost.CreateBuilder(url, _filesFolder);
        // These in-memory values are added after CreateBuilder's own sources, so they take
        // precedence over any configured Elasticsearch URIs and processing base URL.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["ElasticSearchSettings:Uris"] = elasticUrl, ["Enterprise:ProcessReprocessing:BaseUrl"] = processingUrl });
        builder.WebHost.UseUrls(url);
        _app = await ApiHost.StartAsync(builder);
        Client = new HttpClient { BaseAddress = new Uri(url) };

        await SignInWithTenantAndDossierAsync();
    }

    private async Task SignInWithTenantAndDossierAsync()
    {
        // Index 0 is taken from both semicolon-separated lists, so the first allowed id and the
        // first allowed name are used as a pair; the name is matched against the IdP tenants
        // below.
        var seededTenantId = Configuration["Authentication:Configuration:AllowedTenantIds"]!.Split(';')[0];
        var seededTenantName = Configuration["Authentication:Configuration:AllowedTenantNames"]!.Split(';')[0];
        // A fresh GUID per fixture gives a new IdP user, and its first eight characters make both
        // the user name and the tenant name unique.
        var userId = Guid.NewGuid().ToString();
        var tokenRequest = new HttpRequestMessage(HttpMethod.Post, "api/users/v1/user/AcquireToken")
        {
            Content = JsonContent.Create(new { Request = new { IdentityProviderTenantId = seededTenantId, UserUniqueIdentifier = userId, UserName = "jobs-" + userId[..8], Groups = Array.Empty<string>() } })
        };
        // No bearer token exists yet, so AcquireToken is authenticated with the configured API key
        // instead.
        tokenRequest.Headers.Add("X-API-key", Configuration["ApiKey"]);
        _token = (await ReadAsync(await Client.SendAsync(tokenRequest))).GetProperty("bearerToken").GetString()!;

        // The login account is created for the token's user first; its idPUserId links the tenant
        // user below, and global administrator rights are granted before any tenant call.
        var loginAccount = await SendAsync(HttpMethod.Post, "api/users/v1/user/CreateSignedInUserLoginAccount", new { });
        await ApiHost.MarkGlobalAdminAsync(Configuration, userId);

        var idPTenants = await SendAsync(HttpMethod.Get, "api/users/v1/idPTenant/GetAll");
        // Single throws if the seeded tenant name matches no IdP tenant or more than one.
        var idPTenantId = idPTenants.EnumerateArray().Single(t => t.GetProperty("idPTenantName").GetString() == seededTenantName).GetProperty("id").GetGuid();
        var tenant = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/tenant", new { tenant = new { idPTenantId, tenantName = "Jobs " + userId[..8] } });
        VirtualTenantId = tenant.GetProperty("externalTenantId").GetGuid();
        var user = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/user", new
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
        UserExternalId = user.GetProperty("externalUserId").GetGuid();

        // Passing SendRawAsync makes the unpack-workflow check and creation run as this signed-in
        // user.
        await ApiHost.EnsureUnpackWorkflowAsync(SendRawAsync);

        var workflow = await SendAsync(HttpMethod.Post, "api/settings/v1/workflow/anonymize", new { workflow = new { name = "Anonimiseren", projectId = 1, workflowId = 2, accountId = 3, tenantId = VirtualTenantId } });
        WorkflowId = workflow.GetProperty("id").GetGuid();
        // Only the anonymize workflow's id is kept in WorkflowId; the export workflow's id is used
        // only as the dossier's exportWorkflowId.
        var exportWorkflow = await SendAsync(HttpMethod.Post, "api/settings/v1/workflow/exportdossier", new { workflow = new { name = "Archiveren", projectId = 11, workflowId = 12, accountId = 13, tenantId = VirtualTenantId } });
        var dossier = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier", new
        {
            dossier = new
            {
                dossierName = "Wegen", applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(3)), workflowId = WorkflowId,
                exportWorkflowId = exportWorkflow.GetProperty("id").GetGuid()
            }
        });
        DossierId = dossier.GetProperty("dossierId").GetInt32();

        var documents = new List<Guid>();
        // Each pair is the upload file name and the text that Pdf draws on its single page.
        foreach (var (name, text) in new[] { ("besluit-wegen.pdf", "Besluit over de wegen"), ("advies-wegen.pdf", "Advies over de wegen"), ("notulen-raad.pdf", "Notulen van de raad") })
        {
            // The multipart form is disposed at the end of each iteration, after its upload has
            // been sent.
            using var form = ApiHost.UploadForm(DossierId, name, Pdf(text), "application/pdf");
            var created = await SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document", form);
            documents.Add(created.GetProperty("documentId").GetGuid());
        }

        DocumentIds = documents;
        // This must come after DocumentIds is assigned, because FinishProcessingAsync iterates
        // that list.
        await FinishProcessingAsync();
    }

    /// <summary>
    /// An upload stays in its processing transaction until the processing system finishes it, and the
    /// export leaves such documents out. The stand-in processes nothing, so its end of the unpack is
    /// sent here with the API key: the upload's metadata, then the transaction's finalization.
    /// </summary>
    private async Task FinishProcessingAsync()
    {
        foreach (var documentId in DocumentIds)
        {
            // The transaction id is read from the Dossiers.Document table by document id, then
            // used in the finalization body.
            var transactionId = (Guid)(await ApiHost.ScalarAsync(Configuration, "SELECT \"TransactionId\" FROM \"Dossiers\".\"Document\" WHERE \"Id\" = @documentId", ("documentId", documentId)))!;
            // ReadAsync is used here only for its success assertion; the returned body is ignored.
            await ReadAsync(await SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/Metadata", new
            {
                documentMetadata = new { documentId, dossierId = DossierId, externalTenantId = VirtualTenantId, originalFileCreatedBy = "Verwerker", calleeAction = 2, documentState = 1 }
            }));
            await ReadAsync(await SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiers/v1/document/FinalizeTransaction", new
            {
                transaction = new { transactionId, documentId }
            }));
        }
    }

    /// <summary>
    /// Unlike SendRawAsync, this sends the API key and no bearer token, so the call is made as the
    /// processing system, not as the signed-in user.
    /// </summary>
    private Task<HttpResponseMessage> SendAsProcessingSystemAsync(HttpMethod method, string path, object body)
    {
        var request = new HttpRequestMessage(method, path) { Content = JsonContent.Create(body) };
        request.Headers.Add("X-API-key", Configuration["ApiKey"]);
        return Client.SendAsync(request);
    }

    /// <summary>Sends a request as the signed-in user and returns the JSON answer (or an empty object).</summary>
    public async Task<JsonElement> SendAsync(HttpMethod method, string path, object? body = null)
    {
        using var response = await SendRawAsync(method, path, body);
        return await ReadAsync(response);
    }

    /// <summary>
    /// The body switch covers three cases: null sends no content, HttpContent (such as an upload
    /// form) is sent as is, and any other object is serialized to JSON. The response is returned
    /// without any status check.
    /// </summary>
    public Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string path, object? body = null)
    {
        var request = new HttpRequestMessage(method, path)
        {
            Content = body switch { null => null, HttpContent content => content, _ => JsonContent.Create(body) }
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return Client.SendAsync(request);
    }

    /// <summary>
    /// Whitespace or empty bodies yield default(JsonElement), whose ValueKind is Undefined. Clone
    /// lets the element outlive the parsed JsonDocument.
    /// </summary>
    private static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // The failure message carries the method, URI, numeric status and body, so a failed setup
        // call names itself.
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage!.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {text}");
        return string.IsNullOrWhiteSpace(text) ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>A one-page PDF showing the text.</summary>
    public static byte[] Pdf(string text)
    {
        // The content stream selects font F1 at size 12, moves to point (72, 720) and shows the
        // text.
        var stream = $"BT /F1 12 Tf 72 720 Td ({text}) Tj ET";
        // Object i is written as number i + 1, so the references 2 0 R through 5 0 R resolve to
        // Pages, Page, the content stream and the font, in array order.
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {stream.Length} >>\nstream\n{stream}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            // Each offset is taken before its object is appended, so it points at "n 0 obj". For
            // example, the first object starts at 9, the length of "%PDF-1.4\n".
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        // This is the position of the xref keyword, which the trailer repeats after startxref.
        var xref = pdf.Length;
        // The count is objects + 1 because entry 0 is the free-list head, so five objects give "0
        // 6". Each entry line is exactly 20 bytes.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        // D10 zero-pads each offset to ten digits, so 9 becomes 0000000009.
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>
    /// Null-conditional calls allow disposal after a partly failed InitializeAsync. The host is
    /// stopped before its helper processes are killed.
    /// </summary>
    public async Task DisposeAsync()
    {
        Client?.Dispose();
        Elastic?.Dispose();
        Processing?.Dispose();
        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        foreach (var standIn in new[] { _elastic, _processing })
        {
            // Only processes still running are killed, together with any children, and the wait
            // ensures they have exited before Dispose.
            if (standIn is { HasExited: false })
            {
                standIn.Kill(entireProcessTree: true);
                await standIn.WaitForExitAsync();
            }

            standIn?.Dispose();
        }

        // The folder is removed last, after the host that writes uploaded files there has stopped.
        if (Directory.Exists(_filesFolder))
        {
            Directory.Delete(_filesFolder, recursive: true);
        }
    }
}
