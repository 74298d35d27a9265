namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// The sort order the document table last applied (field and direction), kept for the circuit so
/// that exports list the documents in the order the user sees them.
/// </summary>
public class SortingService
{
    public string? OrderByFieldName { get; set; }

    public bool? SortAscending { get; set; }
}
