using Brateria.Dossiers.Contracts.V1.Inventory.Dto;

using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Query;

/// <summary>
/// ColumnMap has no initializer, so a new instance holds null and serializes as "columnMap": null
/// until it is assigned. Keys are matched ordinally and case-sensitively.
/// </summary>
public class GetInventoryConfigResponseDto {
    /// <summary>
    ///     Diese Map stellt zu jeder Spalte im Inventurverzeichnis zusätzliche Meta-Informationen bereit. Dabei repräsentiert der Key den technischen Namen der Spalte (z.B. <see cref="InventoryListItem.Number"/>). Damit beliebige Eigenschaften angesprochen werden können, werden sie über den C# <see href="https://learn.microsoft.com/de-de/dotnet/csharp/language-reference/operators/nameof">nameof()-Operator</see> in einen String konvertiert, wie z.B. <c>nameof<see cref="InventoryListItem.Number"/></c>.
    /// </summary>
    [JsonPropertyName("columnMap")]
    public Dictionary<string, InventoryListColumnDefDto> ColumnMap { get; set; }
}
