/*
 * Export workflow: a Workflow with an optional tenant link, created through Create, since both
 * constructors are private.
 */
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.Settings.Domain.Entities;

public sealed class ExportWorkflow : Workflow
{
    private ExportWorkflow()
    {
    }

    private ExportWorkflow(string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem,
        int? tenantId
    ) : base(name, projectId, workflowId, accountId, isSystem)
    {
        TenantId = tenantId;
    }

    public static Result<ExportWorkflow> Create(
        string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem = false,
        int? tenantId = null
    )
    {
        // Always succeeds: the name is trimmed but not checked, so whitespace yields an empty name
        // and null throws on Trim.
        return Result<ExportWorkflow>.Success(new ExportWorkflow(name.Trim(), projectId, workflowId, accountId, isSystem, tenantId));
    }

    public int? TenantId { get; private set; }
    public Tenant? Tenant { get; private set; }
}
