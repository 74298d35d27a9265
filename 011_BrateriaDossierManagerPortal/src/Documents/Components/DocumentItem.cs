using Brateria.Dossiers.Contracts;

namespace Brateria.DossierManager.Portal.Documents.Components;

/// <summary>
/// Represents a document or folder item
/// </summary>
/// <param name="FileName">Name of the file</param>
/// <param name="OriginalFileName">Name of the file without deduplication suffix</param>
/// <param name="IsRemovedWithDeduplication">Indicates whether a deduplicated duplicate is used in place of this file. </param>
public record DocumentItem(string FileName, string OriginalFileName, bool IsRemovedWithDeduplication, IReadOnlyCollection<DocumentItem> Children);
