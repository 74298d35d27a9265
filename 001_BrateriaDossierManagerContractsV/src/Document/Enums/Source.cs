namespace Brateria.DossierManager.Contracts.V1.Document.Enums;

/// <summary>
/// SameOrigin is 0, so an unset Source reads as SameOrigin.
/// </summary>
public enum Source
{
    SameOrigin = 0,
    Child = 1,
    ActiveDocument = 2,

    // The name the orchestration's switch uses for a child document.
    ChildDocument = Child
}
