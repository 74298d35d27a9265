/*
 * Builds the detail view model of one document from a dossier contract response. It checks four
 * required values in order, throws naming the first that is null, and then copies a smaller set of
 * fields than the list-row creator. The contract state is converted through the injected state
 * creator.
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
internal sealed class DocumentViewModelCreator : ICreator<Brateria.Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentViewModel>
{
    /// <summary>
    /// In this document, DocumentStateCreator implements this contract-to-view-model pair.
    /// </summary>
    private readonly ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> _documentStateCreator;

    public DocumentViewModelCreator(ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> documentStateCreator)
    {
        _documentStateCreator = documentStateCreator;
    }

    /// <summary>
    /// Unlike the list-row creator, IsRemoved is neither required nor read. A removed document
    /// therefore keeps its converted contract state here instead of showing Removed.
    /// </summary>
    public async ValueTask<Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentViewModel> CreateAsync(Brateria.Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto source)
    {
        if (source.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentId));
        }

        if (source.DossierDocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierDocumentId));
        }

        if (source.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileName));
        }

        if (source.State is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.State));
        }

        // State is awaited inside the initializer, so an unmapped contract state throws
        // NotSupportedException before any view model is returned. Comment, Tags, SubsetNames,
        // SystemNote and OriginalFileExtension are copied even when null.
        var viewModel = new Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentViewModel
        {
            DocumentId = source.DocumentId.Value,
            DossierDocumentId = source.DossierDocumentId.Value,
            FileName = source.FileName,
            Comment = source.Comment,
            Tags = source.Tags,
            SubsetNames = source.SubsetNames,
            State = await _documentStateCreator.CreateAsync(source.State.Value),
            SystemNote = source.SystemNote,
            OriginalFileExtension = source.OriginalFileExtension
        };

        return viewModel;
    }
}
