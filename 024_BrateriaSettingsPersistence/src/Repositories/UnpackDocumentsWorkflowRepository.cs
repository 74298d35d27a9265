/*
 * Keeps a single unpack-documents workflow configuration row. Reads return the first row found,
 * with no filter or ordering. Saving either inserts the given workflow when the table is empty or
 * copies its fields onto the existing row.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Persistence.Context;

namespace Brateria.Settings.Persistence.Repositories;

[ScopedLifetime]
internal sealed class UnpackDocumentsWorkflowRepository(ISettingsDbContext context) : IUnpackDocumentsWorkflowRepository
{
    private readonly ISettingsDbContext _context = context;

    public async Task<Guid> CreateOrUpdateIfNotExistsAsync(UnpackDocumentsWorkflow workflow, CancellationToken ct)
    {
        var dbEntity = await GetAsync(ct);

        if (dbEntity == null)
        {
            _context.UnpackDocumentsWorkflows.Add(workflow);

            await _context.SaveChangesAsync(ct);

            return workflow.Id;
        }

        // The incoming workflow's own Id is ignored here and the existing row keeps its Id; the
        // change is written because dbEntity was loaded through this context.
        dbEntity.Update(workflow.Name, workflow.ProjectId, workflow.WorkflowId, workflow.AccountId);

        await _context.SaveChangesAsync(ct);

        return dbEntity.Id;
    }

    public async Task<UnpackDocumentsWorkflow?> GetAsync(CancellationToken ct)
    {
        return await _context.UnpackDocumentsWorkflows
            .FirstOrDefaultAsync(ct);
    }
}
