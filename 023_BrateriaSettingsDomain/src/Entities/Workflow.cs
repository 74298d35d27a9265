/*
 * Base for workflows: a name plus project, workflow and account ids, with system and active flags.
 * Subclasses call the protected constructor, which takes a new Guid and starts active, and change
 * settings through Rename and UpdateConfiguration.
 */
using Brateria.Common.Crosscutting.Primitives;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.Settings.Domain.Entities;

public abstract class Workflow : Entity
{
    protected Workflow()
    {
    }

    protected Workflow(string name, int projectId, int workflowId, int accountId, bool isSystem) : base(Guid.NewGuid())
    {
        Name = name;
        ProjectId = projectId;
        WorkflowId = workflowId;
        AccountId = accountId;
        IsSystem = isSystem;
        IsActive = true;
    }

    public string Name { get; protected set; }
    public int ProjectId { get; protected set; }
    public int WorkflowId { get; protected set; }
    public int AccountId { get; protected set; }
    public bool IsSystem { get; protected set; }
    public bool IsActive { get; protected set; }

    /// <summary>
    /// Activate and Deactivate always succeed, also when the flag already has that value.
    /// </summary>
    public Result Activate()
    {
        IsActive = true;
        return Result.Success();
    }

    public Result Deactivate()
    {
        IsActive = false;
        return Result.Success();
    }

    public Result Rename(string name)
    {
        // Null, empty and whitespace names fail; others are stored trimmed, e.g. " Docs " becomes
        // "Docs".
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result.Failure(Error.Failure("Workflow.NameRequired", "Workflow name is required."));
        }

        Name = name.Trim();
        return Result.Success();
    }

    protected Result UpdateConfiguration(string name, int projectId, int workflowId, int accountId)
    {
        // Rename goes first so a bad name returns its failure before any id is assigned.
        var renameResult = Rename(name);
        if (!renameResult.IsSuccess)
        {
            return renameResult;
        }

        ProjectId = projectId;
        WorkflowId = workflowId;
        AccountId = accountId;
        return Result.Success();
    }
}
