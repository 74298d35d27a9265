/*
 * Applies the same data access used for anonymize workflows to export workflows. It offers
 * tenant-scoped lookups by id or for all of a tenant's rows, and an insert that saves at once and
 * returns the key. It also offers a delete by id and GetAsync, which reads a single row with no
 * filter at all.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Persistence.Context;

namespace Brateria.Settings.Persistence.Repositories;

[ScopedLifetime]
internal sealed class ExportWorkflowRepository(ISettingsDbContext context) : IExportWorkflowRepository
{
    private readonly ISettingsDbContext _context = context;

    public async Task<ExportWorkflow?> FindByIdAndExternalTenantIdAsync(Guid id, Guid externalTenantId, CancellationToken ct)
    {
        // The ! only silences the nullable warning; EF Core translates the navigation into SQL, so
        // no tenant object is loaded.
        return await _context.ExportWorkflows
            .FirstOrDefaultAsync(w => w.Id == id && w.Tenant!.ExternalId == externalTenantId, ct);
    }

    public async Task<IReadOnlyCollection<ExportWorkflow>> FindByExternalTenantIdAsync(Guid externalTenantId, CancellationToken ct)
    {
        // An unknown external tenant id gives an empty list, not null.
        return await _context.ExportWorkflows
            .Where(w => w.Tenant!.ExternalId == externalTenantId)
            .ToListAsync(ct);
    }

    public async Task<Guid> CreateWorkflowAsync(ExportWorkflow workflow, CancellationToken ct)
    {
        _context.ExportWorkflows.Add(workflow);

        await _context.SaveChangesAsync(ct);

        return workflow.Id;
    }

    /// <summary>
    /// Takes the first row without ordering, as the unpack workflow repository does.
    /// </summary>
    public async Task<ExportWorkflow?> GetAsync(CancellationToken ct)
    {
        return await _context.ExportWorkflows
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException before anything is removed.
    /// </summary>
    public async Task DeleteWorkflowAsync(Guid workflowId, CancellationToken ct)
    {
        // Loading the row first is what lets Remove mark that tracked entity for deletion.
        var workflow = await _context.ExportWorkflows.FirstOrDefaultAsync(w => w.Id == workflowId, ct)
            ?? throw new KeyNotFoundException($"Export workflow with ID {workflowId} not found.");

        _context.ExportWorkflows.Remove(workflow);

        await _context.SaveChangesAsync(ct);
    }
}
