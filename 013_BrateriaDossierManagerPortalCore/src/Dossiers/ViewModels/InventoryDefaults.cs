using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Contains default inventory list column definitions
/// </summary>
public static class InventoryDefaults
{
	/// <summary>
	/// The full list of available excel columns and their the corresponding inventory properties and default headers
	/// Header texts can be changed at any point in time.
	/// PropertyName must always remain the same
	/// </summary>
#pragma warning disable CA1861
	public static readonly InventoryListColumnDefEntry[] DefaultHeaders = new InventoryListColumnDefEntry[]
	{
		new(InventoryListField.Index, "Document nummer"),
		new(InventoryListField.DossierDocumentId, "Document ID"),
		new(InventoryListField.OriginalFileName, "Bestandsnaam import"),
		new(InventoryListField.FileName, "Bestandsnaam export"),
		new(InventoryListField.ReceiverEmail, "Ontvanger e-mail"),
		new(InventoryListField.SenderEmail, "Afzender e-mail"),
		new(InventoryListField.IsAttachment, "Bijlage ja/nee"),
		new(InventoryListField.DuplicateCount, "Duplicaten"),
		new(InventoryListField.IsDeduplicated, "Ontdubbeld ja/nee"),
		new(InventoryListField.RefusalGrounds, "Weigeringsgrond"),
		new(InventoryListField.IsFailure, "Uitval ja/nee"),
		new(InventoryListField.IsRemoved, "Document verwijderd"),
		new(InventoryListField.PageCountStart, "Aantal pagina's voor"),
		new(InventoryListField.PageCountEnd, "Aantal pagina's na"),
		new(InventoryListField.PageStart, "Pagina start"),
		new(InventoryListField.OriginalFileCreationDate, "Creatiedatum bestand"),
		new(InventoryListField.Comment, "Document notitie"),
		new(InventoryListField.Tags, "Tags"),
		new(InventoryListField.DocumentState, "Document status"),
		new(InventoryListField.Subsets, "Subsets")		
	};
#pragma warning restore CA1861

	/// <summary>
	/// Maps InventoryListField to Excel column headers
	/// </summary>
	public static readonly Dictionary<InventoryListField, string> DefaultHeaderMap = 
		DefaultHeaders.ToDictionary(h => h.PropertyName, h => h.HeaderName);

	/// <summary>
	/// Converts a zero-based index to Excel column notation (A, B, C, ..., Z, AA, AB, ...)
	/// </summary>
	private static string ConvertToExcelColumnName(int index)
	{
		// Builds the bijective base-26 name from the right, so index 0 gives "A", 25 gives "Z", 26
		// gives "AA" and 27 gives "AB". A negative index never enters the loop and returns an
		// empty string.
		string columnName = string.Empty;
		while (index >= 0)
		{
			int remainder = index % 26;
			char letter = (char)('A' + remainder);
			columnName = letter + columnName;
			// The minus one is needed because there is no zero digit. For 26: remainder 0 gives
			// 'A', then 26 / 26 - 1 = 0 gives another 'A', which makes "AA". Dropping it would map
			// 26 to "BA".
			index = index / 26 - 1;
		}
		return columnName;
	}
	
	/// <summary>
	/// Converts to a dictionary that maps (A,B,C..) to InventoryListColumnDefDto (contracts)
	/// </summary>
	public static Dictionary<string, InventoryListColumnDefDto> ToDtoMap()
	{
		var map = new Dictionary<string, InventoryListColumnDefDto>();

		// The column letter comes from each entry's position in DefaultHeaders. Reordering or
		// inserting entries shifts every later column. Only the header texts are free to change.
		for (var i = 0; i < DefaultHeaders.Length; i++)
		{
			var header = DefaultHeaders[i];
			var columnName = ConvertToExcelColumnName(i);
			// The letters are unique for distinct indexes, so nothing in the map is overwritten.
			map[columnName] = new InventoryListColumnDefDto
			{
				PropertyName = header.PropertyName,
				HeaderName = header.HeaderName
			};
		}

		return map;
	}
}
