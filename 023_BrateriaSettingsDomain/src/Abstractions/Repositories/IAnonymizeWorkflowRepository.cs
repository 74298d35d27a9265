/*
 * Contract for storing and finding anonymize workflows, with every lookup scoped by the external
 * tenant Guid and a cancellation token. Lookups return null or a read-only collection.
 */
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Domain.Abstractions.Repositories;

public interface IAnonymizeWorkflowRepository
{
    public Task<AnonymizeWorkflow?> FindByIdAndExternalTenantIdAsync(System.Guid id, System.Guid externalTenantId,
        System.Threading.CancellationToken ct);

    /// <summary>
    /// Matches on the three integer ids together with the tenant.
    /// </summary>
    public Task<AnonymizeWorkflow?> FindByValues(int workflowId, int projectId, int accountId,
        System.Guid externalTenantId,
        System.Threading.CancellationToken ct);

    public Task<System.Collections.Generic.IReadOnlyCollection<AnonymizeWorkflow>>
        FindByExternalTenantIdAsync(System.Guid externalTenantId, System.Threading.CancellationToken ct);

    public Task<System.Guid> CreateWorkflowAsync(AnonymizeWorkflow workflow, System.Threading.CancellationToken ct);
    public Task DeleteWorkflowAsync(System.Guid workflowId, System.Threading.CancellationToken ct);
}
