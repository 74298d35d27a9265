/*
 * Empty response contract for group deletion; it carries no fields.
 */
namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public record DeleteGroupResponseDto
{
}
