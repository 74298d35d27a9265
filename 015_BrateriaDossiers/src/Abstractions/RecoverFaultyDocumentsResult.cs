/*
 * Wraps the recovery items for a batch and, when asked, derives the subset that failed or still
 * carries an error or process state.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brateria.Dossiers.Abstractions;

public sealed record RecoverFaultyDocumentsResult
{
	public RecoverFaultyDocumentsResult(IReadOnlyCollection<RecoverFaultyDocumentResultItem> Documents)
	{
		this.Documents = Documents;
	}

	public IReadOnlyCollection<RecoverFaultyDocumentResultItem> Documents { get; init; }

	/// <summary>
	/// The filter runs again into a new list on every read. For example, items with the flags
	/// (true,false), (false,false) and (true,true) yield the last two.
	/// </summary>
	public IReadOnlyCollection<RecoverFaultyDocumentResultItem> UnrecoveredDocuments => this.Documents
		.Where(document => !document.Succeeded || document.HasErrorOrProcessState)
		.ToList();

	public void Deconstruct(out IReadOnlyCollection<RecoverFaultyDocumentResultItem> Documents)
	{
		Documents = this.Documents;
	}
}
