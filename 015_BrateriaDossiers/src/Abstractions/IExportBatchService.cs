/*
 * Contract that builds an export batch for one dossier under a folder root from an inventory
 * result. It takes a flag named includeJson and a cancellation token.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IExportBatchService
{
    Task CreateFromInventoryAsync(
        string folderRoot,
        int dossierId,
        CreateInventoryResponseDto inventoryResult,
        bool includeJson,
        CancellationToken cancellationToken);
}
