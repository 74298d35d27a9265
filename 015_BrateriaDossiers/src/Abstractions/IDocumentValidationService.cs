/*
 * Contract that validates documents described by a request DTO and returns a response DTO; the
 * token lets callers cancel the work.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentValidationService
{
    Task<ValidateDocumentsResponseDto> ValidateAsync(
        ValidateDocumentsRequestDto dto,
        CancellationToken cancellationToken);
}
