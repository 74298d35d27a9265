namespace Brateria.DossierManager.Portal.ComponentLibrary.Interfaces;

/// <summary>
/// A row that can be ticked in a table.
/// </summary>
public interface ISelectable
{
    bool IsSelected { get; set; }
}
