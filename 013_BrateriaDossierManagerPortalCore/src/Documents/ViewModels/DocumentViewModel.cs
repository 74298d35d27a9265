/*
 * Smaller record with a document's identity, name, comment, tags, subsets, state, system note and
 * extension, lacking the list record's selection, hierarchy and similarity data.
 */
namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

public record DocumentViewModel
{
    public required Guid DocumentId { get; set; }

    public required int DossierDocumentId { get; set; }

    public required string FileName { get; set; }

    public string? Comment { get; set; }

    public string[]? Tags { get; set; }

    public string[]? SubsetNames { get; set; }

    public required DocumentState State { get; set; }

    public string? SystemNote { get; set; }

    public string? OriginalFileExtension { get; set; }
}
