/*
 * Runs the processing-server app in-process on a loopback port chosen at startup. ProcessService
 * and ProcessReProcessService are pointed at it through IHttpClientFactory and
 * ProcessReprocessOptions.BaseUrl. The tests create a process and read it back with a plain
 * HttpClient to see which fields the server kept. They also check that a rejected request surfaces
 * as an HttpRequestException carrying the status, and that a bulk reprocess group can be created
 * and then deleted by its group id. The server is started in InitializeAsync and stopped in
 * DisposeAsync around each test.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Brateria.Connectors.Enterprise.Models;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using Brateria.Stubs.ProcessingServer;

namespace Brateria.Tests.ConnectorsEnterprise;

/// <summary>
/// The Enterprise connector against the processing-system stand-in, served on a free loopback port.
/// </summary>
public sealed class ProcessClientTests : IAsyncLifetime
{
    private WebApplication _server = null!;
    private ServiceProvider _services = null!;
    private Uri _baseUrl = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the server bind any free port; the real address is read from Urls only after
        // StartAsync has bound it.
        _server = ProcessingServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        _baseUrl = new Uri(_server.Urls.First());

        var services = new ServiceCollection();
        services.AddHttpClient();
        // BaseUrl is set from the started server's address, so the options are configured only
        // once the port is known.
        services.Configure<ProcessReprocessOptions>(o => o.BaseUrl = _baseUrl.ToString());
        _services = services.BuildServiceProvider();
    }

    public async Task DisposeAsync()
    {
        await _services.DisposeAsync();
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    /// <summary>
    /// Builds a new service per call on the container's shared client factory and options.
    /// </summary>
    private ProcessService ProcessService() =>
        new(_services.GetRequiredService<IHttpClientFactory>(), _services.GetRequiredService<IOptions<ProcessReprocessOptions>>());

    [Fact]
    public async Task CreateProcess_SendsTheAnonymizeRequestUnderTheContractNames()
    {
        var documentId = Guid.NewGuid();
        var response = await ProcessService().CreateProcess(new AnonymizeDocumentRequestDto
        {
            ProjectId = 11, AccountId = 12, WorkflowId = 13,
            DocumentId = documentId, DossierId = 7, DossierDocumentId = 4,
            FilePath = "/files/a.pdf", OriginalFileName = "a.pdf",
            ExternalTenantId = Guid.NewGuid(), IdentityProviderId = "idp-1",
            DocumentTags = "x|y"
        });

        // ProcessId must be present, since the lookup URL below is built from it.
        Assert.NotNull(response?.ProcessId);
        using var http = new HttpClient { BaseAddress = _baseUrl };
        var kept = await http.GetFromJsonAsync<GetProcessResponseDto>(
            $"api/enterprise/v1/process/GetById?id={response.ProcessId}");
        // The stored process renames fields: WorkflowId comes back as FlowId, the dossier and
        // dossier-document ids are written into TagDescription, and IdentityProviderId becomes
        // AccessLabel.
        Assert.Equal((11, 12, 13), (kept!.ProjectId, kept.AccountId, kept.FlowId));
        Assert.Equal("DossierId: 7 - DocumentId: 4", kept.TagDescription);
        Assert.Equal("idp-1", kept.AccessLabel);
    }

    [Fact]
    public async Task CreateProcess_WhenTheSystemRejectsTheRequest_Throws()
    {
        // An unpack request without a file path fails the processing system's Required check.
        var exception = await Assert.ThrowsAsync<HttpRequestException>(() => ProcessService().CreateProcess(
            new UnpackDocumentRequestDto
            {
                ProjectId = 1, AccountId = 2, WorkflowId = 3, DossierId = 7, DocumentId = Guid.NewGuid(),
                DossierDocumentId = 1, OriginalFileName = "a.pdf", ExternalTenantId = Guid.NewGuid(),
                TransactionId = Guid.NewGuid()
            }));

        // The rejected call's status code is carried on the exception.
        Assert.Equal(HttpStatusCode.BadRequest, exception.StatusCode);
    }

    [Fact]
    public async Task ReprocessBulk_ThenDeleteByGroup_DeletesTheProcessesHandedOut()
    {
        var groupId = Guid.NewGuid();
        var documents = new[] { Guid.NewGuid(), Guid.NewGuid() };
        var reProcessService = new ProcessReProcessService(_services.GetRequiredService<IHttpClientFactory>(),
            _services.GetRequiredService<IOptions<ProcessReprocessOptions>>());

        // The response maps each document id to its process id and carries a manual validation URL
        // ending in the dossier id and the group id.
        var created = await reProcessService.CreateProcessReProcess(new CreateProcessReprocessBulkRequestDto
        {
            ProjectId = 1, AccountId = 2, WorkflowId = 3, DossierId = 9, DossierName = "D",
            VirtualTenantId = Guid.NewGuid(), GroupId = groupId,
            Documents = documents.Select(id => new CreateProcessReprocessBulkDocumentDto
            {
                DossierDocumentId = id, MetaDataPath = "/m", PdfFilePath = "/p", UserFileName = "u", TagDescription = "t"
            }).ToList()
        }, skipValidationWhenValid: true);

        Assert.Equal(documents.Order(), created!.DocumentProcessIds!.Keys.Order());
        Assert.EndsWith($"/9/group/{groupId}", created.ManualValidationUrl!.ToString());

        var deleted = await ProcessService().DeleteProcessesForDocuments(
            new DeleteProcessesByGroupIdCommand { GroupId = groupId }, CancellationToken.None);

        // Deleting by group id must remove exactly the process ids the bulk call handed out; both
        // sides are sorted, and v!.Value relies on every document having received an id.
        Assert.Equal(created.DocumentProcessIds.Values.Select(v => v!.Value).Order(), deleted.DeletedProcessIds.Order());
    }
}
