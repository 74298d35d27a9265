/*
 * MediatR command that saves the inventory column setup of one dossier and yields
 * SaveInventoryConfigResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Command;

public class SaveInventoryConfigCommand : IRequest<SaveInventoryConfigResponseDto>
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; init; }

    /// <summary>
    /// Each string key maps to one column definition; like DossierId, it is init-only.
    /// </summary>
    [Required]
    [JsonPropertyName("columnMap")]
    public Dictionary<string, InventoryListColumnDefDto> ColumnMap { get; init; }
}
