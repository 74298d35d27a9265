/*
 * Immutable record describing an anonymize workflow, compared by value across all five properties.
 */
namespace Brateria.DossierManager.Portal.Core.Settings.ViewModels;

public record AnonymizeWorkflowViewModel
{
    /// <summary>
    /// Every property must be set when the record is created and cannot change afterward.
    /// </summary>
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required int ProjectId { get; init; }
    public required int AccountId { get; init; }
    public required int WorkflowId { get; init; }
}
