/*
 * Serialized answer holding one nullable Guid, written to JSON as idPUserId.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public record CreateSignedInIdPUserResponseDto
{
    [JsonPropertyName("idPUserId")]
    public Guid? IdPUserId { get; set; }
}
