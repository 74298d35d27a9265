namespace Brateria.Dossiers.Services;

/// <summary>
/// Splits marketing-style strings on common separators into useful fragments for extraction.
/// </summary>
internal static partial class DocumentNerTextSegments
{
	/// <summary>
	/// Splits dossier keyword text by newline, semicolon, comma, and pipe for marketing-style blobs.
	/// </summary>
	/// <param name="searchText">Nullable raw keyword text.</param>
	/// <returns>HashSet of non-empty trimmed segments.</returns>
	public static HashSet<string> GetSearchTextSegments(string? searchText)
	{
		// Duplicates collapse and set order is not guaranteed, so callers must not rely on segment
		// order.
		var segments = new HashSet<string>();
		if (string.IsNullOrWhiteSpace(searchText))
		{
			return segments;
		}
		// Text with no separator is returned whole after trimming, skipping the split.
		if (!searchText.Contains(';') && !searchText.Contains(',') && !searchText.Contains('\n') && !searchText.Contains('|'))
		{
			segments.Add(searchText.Trim());
			return segments;
		}
		// Carriage returns become line breaks so "\r\n" and lone "\r" both split lines; the extra
		// empty line yields no segment.
		var normalized = searchText.Replace('\r', '\n');
		var lines = normalized.Split('\n');
		foreach (var line in lines)
		{
			var parts = line.Split([';', ',', '|'], StringSplitOptions.RemoveEmptyEntries);
			foreach (var part in parts)
			{
				var trimmed = part.Trim();
				if (trimmed.Length > 0)
				{
					segments.Add(trimmed);
				}
			}
		}
		return segments;
	}
}
