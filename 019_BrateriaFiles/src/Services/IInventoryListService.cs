/*
 * Builds an xlsx inventory list in a destination folder from template items and an image system
 * file. Columns come from a map keyed by string.
 */
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.SystemFile.Dto;

namespace Brateria.Files.Services;

public interface IInventoryListService
{
    Task CreateXlsxInventoryListAsync(
        IEnumerable<InventoryItemDto> inventoryListTemplate,
        string destinationFolder,
        GetSystemFileResponseDto image,
        Dictionary<string, InventoryListColumnDefDto> columnMap);
}
