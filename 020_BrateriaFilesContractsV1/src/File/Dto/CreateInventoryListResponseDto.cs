/*
 * An empty record with no members, which serializes to an empty JSON object.
 */
namespace Brateria.Files.Contracts.V1.File.Dto;

public record CreateInventoryListResponseDto;
