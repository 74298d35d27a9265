/*
 * Empty response for saving an inventory configuration; it carries no fields.
 */
namespace Brateria.Dossiers.Contracts.V1.Inventory.Dto;

public class SaveInventoryConfigResponseDto
{
}
