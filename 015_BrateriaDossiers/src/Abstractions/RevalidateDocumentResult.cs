/*
 * Immutable result of revalidating a document: the integer process identifiers and a Uri for
 * manual validation, with a constructor and Deconstruct in the same order.
 */
using System;
using System.Collections.Generic;

namespace Brateria.Dossiers.Abstractions;

public sealed record RevalidateDocumentResult
{
	public RevalidateDocumentResult(IReadOnlyCollection<int> ProcessIds, Uri ManualValidationUrl)
	{
		this.ProcessIds = ProcessIds;
		this.ManualValidationUrl = ManualValidationUrl;
	}

	/// <summary>
	/// Record equality compares this collection by reference, not by its elements.
	/// </summary>
	public IReadOnlyCollection<int> ProcessIds { get; init; }

	public Uri ManualValidationUrl { get; init; }

	public void Deconstruct(out IReadOnlyCollection<int> ProcessIds, out Uri ManualValidationUrl)
	{
		ProcessIds = this.ProcessIds;
		ManualValidationUrl = this.ManualValidationUrl;
	}
}
