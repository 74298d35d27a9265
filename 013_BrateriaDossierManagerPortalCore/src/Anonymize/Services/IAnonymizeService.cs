/*
 * Contract for getting manual validation or re-validation URLs for dossier documents, for a single
 * document, for a set with an optional group and ordering, or for re-validating a list.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Portal.Core.Anonymize.Services;

public interface IAnonymizeService
{
    Task<ValidateDocumentsResponseDto> GetDocumentManualValidationUrlAsync(int dossierId, Guid documentId, Guid? groupId = null);
    Task<ValidateDocumentsResponseDto> GetDocumentsManualValidationUrlAsync(int dossierId, IEnumerable<Guid> documentIds, Guid? groupId, bool orderAscending = true, string orderByFieldName = null);
    Task<ReValidateDocumentsResponseDto> GetDocumentManualReValidationUrlAsync(int dossierId, List<Guid> documentIds);
}
