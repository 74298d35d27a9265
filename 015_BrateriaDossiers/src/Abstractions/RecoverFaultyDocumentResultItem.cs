/*
 * Immutable outcome of one document's recovery attempt, pairing a Guid identifier with an integer
 * one and two flags. RecoverFaultyDocumentsResult reads both flags to decide whether the item
 * counts as unrecovered.
 */
using System;

namespace Brateria.Dossiers.Abstractions;

public sealed record RecoverFaultyDocumentResultItem
{
	public RecoverFaultyDocumentResultItem(Guid DocumentId, int DossierDocumentId, bool Succeeded, bool HasErrorOrProcessState)
	{
		this.DocumentId = DocumentId;
		this.DossierDocumentId = DossierDocumentId;
		this.Succeeded = Succeeded;
		this.HasErrorOrProcessState = HasErrorOrProcessState;
	}

	public Guid DocumentId { get; init; }

	public int DossierDocumentId { get; init; }

	public bool Succeeded { get; init; }

	/// <summary>
	/// This is read together with Succeeded: an item whose Succeeded is true still counts as
	/// unrecovered when this flag is true.
	/// </summary>
	public bool HasErrorOrProcessState { get; init; }

	public void Deconstruct(out Guid DocumentId, out int DossierDocumentId, out bool Succeeded, out bool HasErrorOrProcessState)
	{
		DocumentId = this.DocumentId;
		DossierDocumentId = this.DossierDocumentId;
		Succeeded = this.Succeeded;
		HasErrorOrProcessState = this.HasErrorOrProcessState;
	}
}
