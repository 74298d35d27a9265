/*
 * Empty response record for restoring documents; it holds no data.
 */
namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record RestoreDocumentsResponseDto
{}
