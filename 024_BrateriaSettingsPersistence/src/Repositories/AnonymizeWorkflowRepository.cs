/*
 * Reads, adds and removes anonymize workflows through the settings database context with Entity
 * Framework Core. Lookups filter by the tenant's external id through the Tenant navigation, so
 * callers never need the stored tenant key. Each write runs its own SaveChangesAsync on the scoped
 * context, so it is stored when the call returns.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Persistence.Context;

namespace Brateria.Settings.Persistence.Repositories;

[ScopedLifetime]
internal sealed class AnonymizeWorkflowRepository(ISettingsDbContext context) : IAnonymizeWorkflowRepository
{
    private readonly ISettingsDbContext _context = context;

    /// <summary>
    /// Gives null both for an unknown id and for a workflow of another tenant, so callers cannot
    /// tell the two apart.
    /// </summary>
    public async Task<AnonymizeWorkflow?> FindByIdAndExternalTenantIdAsync(Guid id, Guid externalTenantId, CancellationToken ct)
    {
        return await _context.AnonymizeWorkflows
            .FirstOrDefaultAsync(w => w.Id == id && w.Tenant!.ExternalId == externalTenantId, ct);
    }

    /// <summary>
    /// There is no ordering, so if more than one row matches these four values, which one comes
    /// back is not fixed.
    /// </summary>
    public async Task<AnonymizeWorkflow?> FindByValues(int workflowId, int projectId, int accountId, Guid externalTenantId, CancellationToken ct)
    {
        return await _context.AnonymizeWorkflows
            .FirstOrDefaultAsync(w => w.WorkflowId == workflowId
                                      && w.ProjectId == projectId
                                      && w.AccountId == accountId
                                      && w.Tenant!.ExternalId == externalTenantId, ct);
    }

    public async Task<IReadOnlyCollection<AnonymizeWorkflow>> FindByExternalTenantIdAsync(Guid externalTenantId, CancellationToken ct)
    {
        return await _context.AnonymizeWorkflows
            .Where(w => w.Tenant!.ExternalId == externalTenantId)
            .ToListAsync(ct);
    }

    public async Task<Guid> CreateWorkflowAsync(AnonymizeWorkflow workflow, CancellationToken ct)
    {
        _context.AnonymizeWorkflows.Add(workflow);

        await _context.SaveChangesAsync(ct);

        // Read after the save, so the caller gets the key the stored entity holds.
        return workflow.Id;
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException before anything is removed.
    /// </summary>
    public async Task DeleteWorkflowAsync(Guid workflowId, CancellationToken ct)
    {
        // The row is found by Id only; the tenant plays no part here.
        var workflow = await _context.AnonymizeWorkflows.FirstOrDefaultAsync(w => w.Id == workflowId, ct)
            ?? throw new KeyNotFoundException($"Anonymize workflow with ID {workflowId} not found.");

        _context.AnonymizeWorkflows.Remove(workflow);

        await _context.SaveChangesAsync(ct);
    }
}
