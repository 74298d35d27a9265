/*
 * Empty response for document deletion. It carries no data and serializes as an empty JSON object.
 */
namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record DeleteDocumentsResponseDto
{
}
