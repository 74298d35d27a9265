using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.Enterprise.Models;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Enterprise.DossierManager.Contracts.V1.Constants;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Connectors.Enterprise.Services.Process;

/// <summary>
/// Builds process requests from document DTOs and sends them to the processes routes. Every call
/// throws HttpRequestException on a non-success status.
/// </summary>
[ScopedLifetime]
public class ProcessService : IProcessService
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Uses the same options type as ProcessReProcessService, so both services build their clients
    /// from the same settings.
    /// </summary>
    private readonly ProcessReprocessOptions _options;

    public ProcessService(IHttpClientFactory httpClientFactory, IOptions<ProcessReprocessOptions> options)
    {
        _httpClientFactory = httpClientFactory;
        _options = options.Value;
    }

    /// <summary>
    /// Anonymize variant. It is the only one that sets MetaDataPath, AccessLabel (from
    /// IdentityProviderId) and DocumentTags.
    /// </summary>
    public Task<CreateProcessResponseDto?> CreateProcess(AnonymizeDocumentRequestDto request)
    {
        // DocumentId feeds DossierDocumentId and DossierDocumentId feeds DossierDocumentIdInt, so
        // the two must not be swapped. UserFileName repeats OriginalFileName.
        var process = new CreateProcessRequestDto
        {
            ProjectId = request.ProjectId,
            AccountId = request.AccountId,
            WorkflowId = request.WorkflowId,
            FilePath = request.FilePath!,
            MetaDataPath = request.MetaDataPath!,
            OriginalFileName = request.OriginalFileName!,
            UserFileName = request.OriginalFileName!,
            DossierId = request.DossierId,
            DossierDocumentId = request.DocumentId,
            DossierDocumentIdInt = request.DossierDocumentId,
            VirtualTenantId = request.ExternalTenantId,
            TagDescription = TagDescription(request.DossierId, request.DossierDocumentId),
            AccessLabel = request.IdentityProviderId!,
            DocumentTags = request.DocumentTags!,
            MetadataFields = request.MetadataFields!
        };

        return PostProcess(process);
    }

    /// <summary>
    /// Unpack variant. It adds SubSetId and TransactionId and sends no metadata path, access label
    /// or document tags.
    /// </summary>
    public Task<CreateProcessResponseDto?> CreateProcess(UnpackDocumentRequestDto request)
    {
        // The null-forgiving operators only silence warnings, so a null path or name is posted as
        // null. TagDescription(12, 34) gives "DossierId: 12 - DocumentId: 34"; a null id leaves
        // its slot empty.
        var process = new CreateProcessRequestDto
        {
            ProjectId = request.ProjectId,
            AccountId = request.AccountId,
            WorkflowId = request.WorkflowId,
            FilePath = request.FilePath!,
            OriginalFileName = request.OriginalFileName!,
            UserFileName = request.OriginalFileName!,
            DossierId = request.DossierId,
            DossierDocumentId = request.DocumentId,
            DossierDocumentIdInt = request.DossierDocumentId,
            VirtualTenantId = request.ExternalTenantId,
            TagDescription = TagDescription(request.DossierId, request.DossierDocumentId),
            SubSetId = request.SubsetId,
            TransactionId = request.TransactionId,
            MetadataFields = request.MetadataFields!
        };

        return PostProcess(process);
    }

    public async Task<CreateProcessExportResponseDto?> CreateProcessExport(CreateProcessExportRequestDto request)
    {
        var client = CreateClient();

        var response = await client.PostAsJsonAsync($"{EnterpriseRouteConstants.Processes}/{EnterpriseRouteConstants.ProcessExporting}",
            new CreateProcessExportCommand { Process = request });
        response.EnsureSuccessStatusCode();

        return await EnterpriseHttpClient.ReadOptional<CreateProcessExportResponseDto>(response);
    }

    public async Task<DeleteProcessesByGroupIdResponseDto> DeleteProcessesForDocuments(
        DeleteProcessesByGroupIdCommand command, CancellationToken cancellationToken)
    {
        // Checked before any client is created, so a missing group id never reaches the network.
        if (command.GroupId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.GroupId));
        }

        var client = CreateClient();
        // The placeholder text must match the route constant exactly; otherwise Replace leaves
        // "{groupId:guid}" in the URL.
        var route = EnterpriseRouteConstants.ProcessReprocessingBulkByGroupId
            .Replace("{groupId:guid}", command.GroupId.Value.ToString());

        // Only this call passes the cancellation token, both to the request and to the body read.
        var response = await client.DeleteAsync($"{EnterpriseRouteConstants.Processes}/{route}", cancellationToken);
        response.EnsureSuccessStatusCode();

        // A literal JSON null becomes RequiredPropertyIsNullException instead of a null result.
        return await response.Content.ReadFromJsonAsync<DeleteProcessesByGroupIdResponseDto>(cancellationToken)
               ?? throw new RequiredPropertyIsNullException(nameof(DeleteProcessesByGroupIdResponseDto));
    }

    private async Task<CreateProcessResponseDto?> PostProcess(CreateProcessRequestDto process)
    {
        var client = CreateClient();

        var response = await client.PostAsJsonAsync(EnterpriseRouteConstants.Processes,
            new CreateProcessCommand { Process = process });
        response.EnsureSuccessStatusCode();

        return await EnterpriseHttpClient.ReadOptional<CreateProcessResponseDto>(response);
    }

    /// <summary>
    /// Same description as the bulk reprocess documents carry.
    /// </summary>
    private static string TagDescription(int? dossierId, int? dossierDocumentId) =>
        $"DossierId: {dossierId} - DocumentId: {dossierDocumentId}";

    /// <summary>
    /// No client is kept in this service; each call gets a new one from
    /// EnterpriseHttpClient.Create.
    /// </summary>
    private HttpClient CreateClient() => EnterpriseHttpClient.Create(_httpClientFactory, _options);
}
