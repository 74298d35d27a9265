/*
 * Anonymize workflow: a Workflow with an optional tenant link, built from outside through Create,
 * since both constructors are private.
 */
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.Settings.Domain.Entities;

public sealed class AnonymizeWorkflow : Workflow
{
    private AnonymizeWorkflow()
    {
    }

    private AnonymizeWorkflow(string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem,
        int? tenantId
    ) : base(name, projectId, workflowId, accountId, isSystem)
    {
        TenantId = tenantId;
    }

    public static Result<AnonymizeWorkflow> Create(
        string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem = false,
        int? tenantId = null
    )
    {
        // Always succeeds: the name is trimmed but not checked, so a whitespace name is stored
        // empty and a null name throws on Trim.
        return Result<AnonymizeWorkflow>.Success(new AnonymizeWorkflow(name.Trim(), projectId, workflowId, accountId, isSystem, tenantId));
    }

    public int? TenantId { get; private set; }
    public Tenant? Tenant { get; private set; }
}
