using System.Collections.Immutable;

namespace Brateria.Dossiers.Services;

/// <summary>
/// Builds combined training exemplars from dossier keywords and LLM document annotations.
/// </summary>
internal static partial class ClassificationTrainingDataService
{
	/// <summary>
	/// Builds labeled snippet sequences per label from both knowledge sources, preferring separator-bounded
	/// segments from dossier keywords when available.
	/// </summary>
	/// <param name="keywordTitle">Dossier keyword phrase (e.g. <c>Annual report</c> or segment titles).</param>
	/// <param name="labelTitle">Corpus label name for the training row.</param>
	/// <param name="parsedExamples">Non-empty example strings from dossier keywords.</param>
	/// <param name="annotations">LLM-labeled snippets from the same corpus link.</param>
	/// <returns>Exemplars keyed by normalized label title; order is deterministic.</returns>
	public static IReadOnlyList<(string Label, ImmutableArray<string> Snippets)> BuildLabeledSnippets(
		string keywordTitle,
		string labelTitle,
		List<string> parsedExamples,
		IReadOnlyList<DocumentAnnotation> annotations)
	{
		// Case-insensitive keys merge keyword and annotation labels that differ only in casing
		// into one exemplar list.
		var byLabel = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		void Append(string normalizedLabel, IEnumerable<string?> rawSnippets)
		{
			if (!byLabel.TryGetValue(normalizedLabel, out var list))
			{
				list = [];
				byLabel[normalizedLabel] = list;
			}

			foreach (var raw in rawSnippets)
			{
				foreach (var piece in MaximalSeparatorSegments(raw))
				{
					list.Add(piece);
				}
			}
		}

		if (parsedExamples.Count > 0)
		{
			// A mapped label of "?" means the keyword has no training label, so its examples are
			// dropped.
			var mapped = KeywordTrainingLabelMapper.Map(keywordTitle, labelTitle, DossierKeywordClassificationOnlyTitles.Contains(keywordTitle));
			if (mapped != "?")
			{
				Append(mapped, parsedExamples);
			}
		}

		// Annotations are grouped first so each label's snippets stay in their encounter order
		// before being merged after any keyword examples.
		if (annotations.Count > 0)
		{
			// Group preserving encounter order (matches DocumentAnnotation query order).
			var groups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

			foreach (var ann in annotations)
			{
				var raw = ann.Label?.Trim();
				// Blank or missing annotation labels are pooled under "General".
				var lab = string.IsNullOrWhiteSpace(raw) ? "General" : raw;
				if (!groups.TryGetValue(lab, out var snips))
				{
					snips = [];
					groups[lab] = snips;
				}

				foreach (var segment in MaximalSeparatorSegments(ann.Snippet))
				{
					snips.Add(segment);
				}
			}

			foreach (var (lab, snips) in groups)
			{
				Append(lab, snips);
			}
		}

		// Labels whose segments all came out empty are dropped; sorting by key makes the output
		// order independent of input order.
		return byLabel
			.Where(kv => kv.Value.Count > 0)
			.OrderBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
			.Select(kv => (kv.Key, kv.Value.ToImmutableArray()))
			.ToArray();
	}
}
