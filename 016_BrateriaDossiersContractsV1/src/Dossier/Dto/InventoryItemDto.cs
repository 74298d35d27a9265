using Brateria.Dossiers.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

/// <summary>
/// One row of the inventory: the list item, the files of its document, and the e-mail addresses
/// of an e-mail document.
/// </summary>
public sealed record InventoryItemDto
{
    public int Index { get; set; }

    public InventoryListItemDto InventoryListItem { get; set; } = null!;

    public IEnumerable<GetFileResponseDto>? Files { get; set; }

    public bool? IncludePageNumbers { get; set; }

    public string? SenderEmail { get; set; }

    public string? ReceiverEmail { get; set; }
}
