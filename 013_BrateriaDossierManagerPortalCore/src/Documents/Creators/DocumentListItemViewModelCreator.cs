/*
 * Turns a document response from the dossier contract into a list-row view model. It first rejects
 * the response if any of five required values is null, then converts the contract state once
 * through the injected state creator and copies the remaining fields unchanged. A removed document
 * gets Removed as its displayed state, while the converted state is kept separately so the row
 * carries both.
 */
using DossierState = Brateria.DossierManager.Portal.Core.Dossiers.ViewModels.DossierState;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Utils;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Files.Contracts.V1.File;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Users.Contracts.V1.Group;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using DocumentActivityType = Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentActivityType;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.DossierManager.Portal.Core.Documents.Creators;

[ScopedLifetime]
internal sealed class DocumentListItemViewModelCreator : ICreator<Brateria.Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentListItemViewModel>
{
    /// <summary>
    /// In this document, DocumentStateCreator implements this contract-to-view-model pair.
    /// </summary>
    private readonly ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> _documentStateCreator;

    public DocumentListItemViewModelCreator(ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> documentStateCreator)
    {
        _documentStateCreator = documentStateCreator;
    }

    /// <summary>
    /// The checks run in a fixed order, so when several values are null, the exception names the
    /// first: DocumentId, FileName, IsRemoved, State, then DossierDocumentId. Optional fields such
    /// as Comment, Tags or Path are copied even when null.
    /// </summary>
    public async ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentListItemViewModel> CreateAsync(Brateria.Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto source)
    {
        if (source.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentId));
        }

        if (source.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileName));
        }

        // IsRemoved must be present because it decides the displayed state below.
        if (source.IsRemoved is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.IsRemoved));
        }

        if (source.State is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.State));
        }

        if (source.DossierDocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierDocumentId));
        }

        // Converted once and used twice, as OriginalState and, unless the document is removed, as
        // State; an unmapped contract state throws NotSupportedException out of the state creator.
        var originalState = await _documentStateCreator.CreateAsync(source.State.Value);

        // Every new row starts with IsSelected false. When IsRemoved is true, State becomes
        // Removed whatever the source says: a Saved document that was removed shows State Removed
        // with OriginalState Saved, while one not removed has State equal to OriginalState.
        var viewModel = new Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentListItemViewModel
        {
            IsSelected = false,
            DocumentId = source.DocumentId.Value,
            DossierDocumentId = source.DossierDocumentId.Value,
            FileName = source.FileName,
            Comment = source.Comment,
            Tags = source.Tags,
            SubsetNames = source.SubsetNames,
            OriginalState = originalState,
            IsDuplicate = source.IsDuplicate,
            OriginalFileExtension = source.OriginalFileExtension,
            OriginalFileCreationDate = source.OriginalFileCreationDate,
            UploadedAt = source.UploadedAt,
            Level = source.Level,
            Path = source.Path,
            ParentDocumentId = source.ParentDocumentId,
            State = source.IsRemoved.Value == true ? Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Removed : originalState,
            IsRemoved = source.IsRemoved!.Value,
            SystemNote = source.SystemNote,
            HasEmailCluster = source.HasEmailCluster,
            HasSimilars = source.HasSimilars,
            SimilarityScore = source.SimilarityScore,
            CanMove = source.CanMove,
            CanRecoverAndProcess = source.CanRecoverAndProcess,
            PageCountEnd = source.PageCountEnd,
            CommentCount = source.CommentCount
        };

        return viewModel;
    }
}
