/*
 * Request body asking how many dossiers fall under one user status, identified by GUID.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record CountDossiersForUserStatusRequestDto
{
    [Required]
    [JsonPropertyName("userStatusId")]
    public Guid UserStatusKey { get; init; }
}
