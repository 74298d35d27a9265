using Brateria.Connectors.Enterprise.Models;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Connectors.Enterprise.Services.Process;

/// <summary>
/// Client of the process routes of the external process service.
/// </summary>
public interface IProcessService
{
    /// <summary>
    /// Creates an anonymization process for one document; null when the service answers without a body.
    /// </summary>
    Task<CreateProcessResponseDto?> CreateProcess(AnonymizeDocumentRequestDto request);

    /// <summary>
    /// Creates an unpack process for one uploaded document; null when the service answers without a body.
    /// </summary>
    Task<CreateProcessResponseDto?> CreateProcess(UnpackDocumentRequestDto request);

    /// <summary>
    /// Hands a processed dossier export to the export workflow; null when the service answers without a body.
    /// </summary>
    Task<CreateProcessExportResponseDto?> CreateProcessExport(CreateProcessExportRequestDto request);

    /// <summary>
    /// Deletes every process of the group and returns the ids the service deleted.
    /// </summary>
    Task<DeleteProcessesByGroupIdResponseDto> DeleteProcessesForDocuments(DeleteProcessesByGroupIdCommand command,
        CancellationToken cancellationToken);
}
