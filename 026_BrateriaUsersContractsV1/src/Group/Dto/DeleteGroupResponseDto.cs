/*
 * Carries no fields, so it serializes as an empty JSON object.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Group.Dto;

public record DeleteGroupResponseDto
{
}
