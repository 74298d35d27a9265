/*
 * Unpack-documents workflow with no tenant link, marked as system by default; Update trims the
 * name and passes all fields to the base UpdateConfiguration.
 */
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.Settings.Domain.Entities;

public sealed class UnpackDocumentsWorkflow : Workflow
{
    private UnpackDocumentsWorkflow()
    {
    }

    private UnpackDocumentsWorkflow(string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem
    ) : base(name, projectId, workflowId, accountId, isSystem)
    {
    }

    public static Result<UnpackDocumentsWorkflow> Create(
        string name,
        int projectId,
        int workflowId,
        int accountId,
        bool isSystem = true
    )
    {
        return Result<UnpackDocumentsWorkflow>.Success(new UnpackDocumentsWorkflow(name.Trim(), projectId, workflowId, accountId, isSystem));
    }

    public Result Update(
        string name,
        int projectId,
        int workflowId,
        int accountId
    )
    {
        // Trim runs first, so null throws here; "   " trims to empty, Rename fails and the ids
        // stay unchanged.
        return UpdateConfiguration(name.Trim(), projectId, workflowId, accountId);
    }
}
