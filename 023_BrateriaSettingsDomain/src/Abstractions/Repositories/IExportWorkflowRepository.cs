/*
 * Contract for storing, finding and deleting export workflows; the tenant-scoped lookups take the
 * external tenant Guid.
 */
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Domain.Abstractions.Repositories;

public interface IExportWorkflowRepository
{
    public Task<ExportWorkflow?> FindByIdAndExternalTenantIdAsync(System.Guid id, System.Guid externalTenantId,
        System.Threading.CancellationToken ct);

    public Task<System.Collections.Generic.IReadOnlyCollection<ExportWorkflow>> FindByExternalTenantIdAsync(
        System.Guid externalTenantId, System.Threading.CancellationToken ct);

    public Task<System.Guid> CreateWorkflowAsync(ExportWorkflow workflow, System.Threading.CancellationToken ct);
    /// <summary>
    /// Takes no id or tenant, so which single workflow, if any, comes back is left to the
    /// implementation.
    /// </summary>
    public Task<ExportWorkflow?> GetAsync(System.Threading.CancellationToken ct);
    public Task DeleteWorkflowAsync(System.Guid workflowId, System.Threading.CancellationToken ct);
}
