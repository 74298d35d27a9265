/*
 * Builds a bulk reprocess request for a dossier, with optional group and tenant Guids and a flag
 * for skipping validation of valid documents. It creates per-document entries from file paths and
 * an optional parent Guid, and maps the bulk response to a validation response DTO.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Dossiers.V1.Document.Features.ValidateDocument;

public interface IValidateDocumentReprocessRequestDtoFactory
{
    ValueTask<CreateProcessReprocessBulkRequestDto> CreateRequestAsync(Domain.Entities.Dossier dossier, Guid? groupId, Guid? externalTenantId, bool skipValidationWhenValid = false);
    ValueTask<CreateProcessReprocessBulkDocumentDto> CreateDocumentAsync(Domain.Entities.Document document, string activeProcessFilePath, string metadataFilePath, Guid? dossierDocumentParentId);
    ValidateDocumentsResponseDto CreateResponse(CreateProcessReprocessBulkResponseDto dto);
}
