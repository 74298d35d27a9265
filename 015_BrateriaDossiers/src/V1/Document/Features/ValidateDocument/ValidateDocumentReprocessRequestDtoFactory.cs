/*
 * Maps domain dossiers and documents onto the bulk reprocess request contract, and maps the reply
 * back into the validation response. CreateRequestAsync fills the dossier-level fields and starts
 * with an empty document list. CreateDocumentAsync builds one document entry, converting the
 * document's state through the injected state creator. CreateResponse copies the manual validation
 * URL and process ids from the reply. The factory keeps only the injected creator, so it holds no
 * per-call state.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Dossiers.V1.Document.Features.ValidateDocument;

[ScopedLifetime]
internal sealed class ValidateDocumentReprocessRequestDtoFactory : IValidateDocumentReprocessRequestDtoFactory
{
    private readonly ICreator<Domain.Enums.DocumentState, DocumentState> _documentStateCreator;

    public ValidateDocumentReprocessRequestDtoFactory(
        ICreator<Domain.Enums.DocumentState, DocumentState> documentStateCreator)
    {
        _documentStateCreator = documentStateCreator;
    }

    /// <summary>
    /// Completes synchronously by wrapping the result in an already finished ValueTask.
    /// externalTenantId is sent as VirtualTenantId, and Documents starts as an empty collection.
    /// </summary>
    public ValueTask<CreateProcessReprocessBulkRequestDto> CreateRequestAsync(
        Domain.Entities.Dossier dossier,
        Guid? groupId,
        Guid? externalTenantId,
        bool skipValidationWhenValid = false)
    {
        return ValueTask.FromResult(new CreateProcessReprocessBulkRequestDto
        {
            WorkflowId = dossier.WorkflowId,
            AccountId = dossier.AccountId,
            ProjectId = dossier.ProjectId,
            DossierId = dossier.Id,
            DossierName = dossier.Name,
            GroupId = groupId,
            VirtualTenantId = externalTenantId,
            Documents = [],
            SkipValidationWhenValid = skipValidationWhenValid
        });
    }

    public async ValueTask<CreateProcessReprocessBulkDocumentDto> CreateDocumentAsync(
        Domain.Entities.Document document,
        string activeProcessFilePath,
        string metadataFilePath,
        Guid? dossierDocumentParentId)
    {
        // The domain state is first converted to the contract enum, then cast by numeric value to
        // the downstream enum in OldState.
        var oldState = await _documentStateCreator.CreateAsync(document.State);

        // Tags are joined with a pipe, so ["a","b"] becomes "a|b" and no tags gives an empty
        // string. A document counts as a parent only when its child list is non-null and has at
        // least one entry.
        return new CreateProcessReprocessBulkDocumentDto
        {
            DossierDocumentId = document.Id,
            UserFileName = document.FileName,
            MetaDataPath = metadataFilePath,
            PdfFilePath = activeProcessFilePath,
            TagDescription = $"DossierId: {document.DossierId} - DocumentId: {document.DocumentId}",
            DossierDocumentIdInt = document.DocumentId,
            DocumentTags = document.Tags.Length > 0
                ? string.Join("|", document.Tags)
                : "",
            OldState = (Enterprise.DossierManager.Contracts.V1.Enums.DocumentState)oldState,
            DossierDocumentParentId = dossierDocumentParentId,
            IsExcluded = document.IsRemoved,
            IsParent = (document.ChildDocuments?.Count ?? 0) > 0,
        };
    }

    public ValidateDocumentsResponseDto CreateResponse(CreateProcessReprocessBulkResponseDto dto)
    {
        return new ValidateDocumentsResponseDto
        {
            ManualValidationUrl = dto.ManualValidationUrl,
            DocumentProcessIds = dto.DocumentProcessIds
        };
    }
}
