/*
 * Response carrying the dossier owner's external user id, which may be null.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record GetDossierOwnerResponseDto
{
    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }
}
