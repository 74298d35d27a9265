/*
 * The response record has no members, so a reply carries no data.
 */
namespace Brateria.DossierManager.Contracts.V1.Settings.Dto;

public record CreateSystemFileResponseDto
{
}
