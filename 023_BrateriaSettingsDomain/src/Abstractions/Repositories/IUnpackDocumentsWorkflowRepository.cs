/*
 * Contract for saving and reading the unpack-documents workflow; neither method takes a tenant,
 * and reading may yield null.
 */
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Domain.Abstractions.Repositories;

public interface IUnpackDocumentsWorkflowRepository
{
    public Task<System.Guid> CreateOrUpdateIfNotExistsAsync(UnpackDocumentsWorkflow workflow,
        System.Threading.CancellationToken ct);

    public Task<UnpackDocumentsWorkflow?> GetAsync(System.Threading.CancellationToken ct);
}
