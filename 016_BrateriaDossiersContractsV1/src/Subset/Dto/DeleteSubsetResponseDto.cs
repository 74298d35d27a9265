/*
 * Declares a positional record with no members, so instances carry no data and all compare equal.
 */
namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
public record DeleteSubsetResponseDto();
