/*
 * Builds the response DTO for one document entity, adding data the entity itself does not carry.
 * It asks the email repository whether an email cluster exists, but only for files whose extension
 * is in the email extension list, and asks the page comment repository for the comment count. The
 * reported state is chosen from the error, process and base states and converted to the contract
 * enum by the injected state creator. For users who are not global admins, the system note is
 * replaced by its translation before it is copied.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using DocumentState = Brateria.Dossiers.Domain.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Creators;

[ScopedLifetime]
public sealed class DocumentCreator
    : ICreator<Domain.Entities.Document, GetDocumentResponseDto>
{
    /// <summary>
    /// Converts domain states to contract states; GetState sends whichever state it picks through
    /// this single creator.
    /// </summary>
    private readonly ICreator<DocumentState, Contracts.V1.Document.Enums.DocumentState> _documentStateCreator;
    private readonly IEmailRepository _emailRepository;
    private readonly IPageCommentRepository _documentCommentRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ITranslateErrorService _translateErrorService;

    public DocumentCreator(
        ICreator<DocumentState, Contracts.V1.Document.Enums.DocumentState> documentStateCreator,
        IEmailRepository emailRepository,
        IPageCommentRepository documentCommentRepository, 
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ITranslateErrorService translateErrorService)
    {
        _documentStateCreator = documentStateCreator;
        _emailRepository = emailRepository;
        _documentCommentRepository = documentCommentRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _translateErrorService = translateErrorService;
    }

    public async ValueTask<GetDocumentResponseDto> CreateAsync(Domain.Entities.Document source)
    {
        var hasEmailCluster = false;
        // For any other extension no repository call is made, and HasEmailCluster stays false.
        if (FileExtensionConstants.EmailExtensions.Contains(source.OriginalFileExtension))
        {
            hasEmailCluster = await _emailRepository.HasEmailCluster(source.Id, source.DossierId);
        }

        // The comment count is requested for every document, keyed by both the document id and the
        // dossier id.
        var commentCount = await _documentCommentRepository.CountDocumentComments(source.Id, source.DossierId);

        var state = await GetState(
            source.State,
            source.ProcessState,
            source.ErrorState);
        
        // This assigns to the source entity, so the caller's Document holds the translated note
        // afterwards. Global admins, and documents without a note, keep the stored text.
        if (!_authenticatedCustomClaimsProvider.GetUserClaims().IsGlobalAdmin && source.SystemNote != null) 
        {
            source.SystemNote = _translateErrorService.TranslateErrorMessage(source.SystemNote);
        }

        // Removed documents show CommentFromRemoving instead of Comment. CanMove is false only
        // while OrderIndex is -1, the value CreateDocumentCreator gives new uploads. HasChildren
        // is false when ChildDocuments is null, because the lifted comparison of null with 0
        // yields false.
        return new GetDocumentResponseDto
        {
            DocumentId = source.Id,
            DossierDocumentId = source.DocumentId,
            FileName = source.FileName,
            Comment = source.IsRemoved ? source.CommentFromRemoving : source.Comment,
            Tags = source.Tags,
            SubsetNames = source.Subsets.Select(s => s.Name).ToArray(),
            State = state,
            IsDuplicate = source.IsDuplicate,
            OriginalFileExtension = source.OriginalFileExtension,
            OriginalFileCreationDate = source.OriginalFileCreationDate,
            UploadedAt = source.UploadedAt,
            Level = source.Level,
            Path = source.Path,
            ParentDocumentId = source.ParentDocumentId,
            IsRemoved = source.IsRemoved,
            IsUnpacked = source.IsUnpacked,
            SystemNote = source.SystemNote,
            HasEmailCluster = hasEmailCluster,
            HasSimilars = source.HasSimilars,
            SimilarityScore = source.SimilarityScore,
            SimilarityGroupId = source.SimilarityGroupId,
            CanMove = source.OrderIndex != -1,
            CanRecoverAndProcess = CanRecoverAndProcess(source),
            ProcessId = source.ProcessId,
            ManualValidationUrl = source.ManualValidationUrl,
            PageCountEnd = source.PageCountEnd,
            CommentCount = commentCount,
            MetadataFields = source.MetadataFields,
            HasChildren = source.ChildDocuments?.Count > 0
        };
    }

    /// <summary>
    /// Returns true only for a document that is neither removed nor deleted, has an ErrorState of
    /// any value, is in the Finalizing process state, and has a base state of ValidationReady,
    /// Saved or Anonymized. For example, ErrorState Error, ProcessState Finalizing, State Saved and
    /// both flags false give true; the same document with State New gives false.
    /// </summary>
    private static bool CanRecoverAndProcess(Domain.Entities.Document? source)
    {
        if (source is null)
        {
            return false;
        }

        return source is { IsRemoved: false, IsDeleted: false, ErrorState: { }, ProcessState: DocumentState.Finalizing } && source.State is DocumentState.ValidationReady or DocumentState.Saved or DocumentState.Anonymized;
    }

    /// <summary>
    /// Picks the first non-null value among errorState, processState and documentState. For
    /// example, State Saved with ProcessState Processing and no ErrorState reports Processing;
    /// adding ErrorState Failure reports Failure instead.
    /// </summary>
    private async Task<Contracts.V1.Document.Enums.DocumentState> GetState(
        DocumentState documentState,
        DocumentState? processState,
        DocumentState? errorState)
    {
        if (errorState is not null)
        {
            return await _documentStateCreator.CreateAsync(errorState.Value);
        }

        if (processState is not null)
        {
            return await _documentStateCreator.CreateAsync(processState.Value);
        }

        return await _documentStateCreator.CreateAsync(documentState);
    }
}
