namespace Brateria.Dossiers.Contracts.V1.Inventory.Dto;

/// <summary>
///     Contains a row definition for the nested recursive inventory table view.
/// </summary>
public sealed record InventoryItemDto {
    /// <summary>
    ///     A sequence number that contains the display order of <see cref="InventoryListItem"/> and it's childs.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// The null! initializer only silences nullable warnings. The value stays null at runtime until
    /// it is assigned.
    /// </summary>
    public InventoryListItemDto InventoryListItem { get; set; } = null!;
}
