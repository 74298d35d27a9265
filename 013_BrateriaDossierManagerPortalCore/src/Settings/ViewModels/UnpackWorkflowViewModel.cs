/*
 * Every member is required, so each object initializer must set all five, and none can change
 * afterwards.
 */
namespace Brateria.DossierManager.Portal.Core.Settings.ViewModels;

public record UnpackWorkflowViewModel
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required int ProjectId { get; init; }
    public required int AccountId { get; init; }
    public required int WorkflowId { get; init; }
}
