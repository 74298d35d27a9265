using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Connectors.Enterprise.Services.Process;

/// <summary>
/// Client of the bulk reprocessing route of the external process service.
/// </summary>
public interface IProcessReProcessService
{
    /// <summary>
    /// Sends the documents for (re)validation as one bulk process; null when the service answers
    /// without a body.
    /// </summary>
    Task<CreateProcessReprocessBulkResponseDto?> CreateProcessReProcess(CreateProcessReprocessBulkRequestDto request,
        bool skipValidationWhenValid);
}
