/*
 * Same shape as the anonymize workflow record but a separate type, so instances of the two never
 * compare equal.
 */
namespace Brateria.DossierManager.Portal.Core.Settings.ViewModels;

public record ExportWorkflowViewModel
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required int ProjectId { get; init; }
    public required int AccountId { get; init; }
    public required int WorkflowId { get; init; }
}
