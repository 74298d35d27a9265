/*
 * Pairs an optional inventory list item with an integer Index.
 */
namespace Brateria.Files.Contracts.V1.File.Dto;

public sealed record InventoryItemDto
{
    public int Index { get; set; }
    public InventoryListItemDto? InventoryListItem { get; set; }
};
