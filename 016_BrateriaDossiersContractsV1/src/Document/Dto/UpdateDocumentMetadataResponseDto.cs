/*
 * Declares an empty response record, so the metadata update reply carries no data fields.
 */
namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentMetadataResponseDto;
