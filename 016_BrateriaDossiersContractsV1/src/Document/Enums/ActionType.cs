namespace Brateria.Dossiers.Contracts.V1.Document.Enums;

/// <summary>
/// Members have no explicit values, so each takes its declaration position from 0; inserting or
/// reordering one changes the numbers of those after it.
/// </summary>
public enum ActionType
{
    ValidationReady,
    Finalized,
    CreateChild,
    General,

    // The name the orchestration uses when it creates a child document.
    CreateDocument = CreateChild
}
