/*
 * Turns portal document actions into calls to two downstream API route families, "api/dossiers"
 * and "api/dossiermanager", through one IDownstreamApiHandler. Each method builds a query or
 * command object, sends it with the matching GET, POST, PATCH or DELETE helper, and then does one
 * of three things: discards the response, maps it to view models through the injected creators, or
 * turns a null response into an empty result or an exception. The two document list queries share
 * one state-filter rule: Removed is taken out of the state list and sent as an IsRemoved flag, and
 * the other states are mapped by the state creator. An upload reports its progress and outcome on
 * the upload file object itself. The monitor methods convert states by numeric value, and any
 * value without a matching member falls back to Error.
 */
using System.Globalization;
using System.Net.Http.Headers;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Pipeline;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Enums;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Documents.Dto;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Files.Upload;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Monitor.Creators;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;

using CreateDocumentResponseDto = Brateria.DossierManager.Contracts.V1.Document.Dto.CreateDocumentResponseDto;

namespace Brateria.DossierManager.Portal.Core.Documents.Services;

using Dossiers = Brateria.Dossiers;

/// <summary>
/// Holds only the injected dependencies, all in readonly fields, and keeps no per-call state, so
/// calls on one instance do not affect each other.
/// </summary>
[ScopedLifetime]
internal sealed class DocumentService : IDocumentService
{
    /// <summary>
    /// Every network call in the class goes through this handler; no method here builds an HTTP
    /// request itself.
    /// </summary>
    private readonly IDownstreamApiHandler _downstreamApiHandler;
    /// <summary>
    /// Maps a contract document DTO to a list row, and is used by every method that returns a list
    /// of DocumentListItemViewModel.
    /// </summary>
    private readonly ICreator<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, DocumentListItemViewModel>
        _documentListItemCreator;
    private readonly ICreator<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, DocumentViewModel>
        _documentCreator;
    /// <summary>
    /// Runs in the opposite direction to the other document creators: view-model state in, contract
    /// state out, so that filter values can be sent downstream.
    /// </summary>
    private readonly ICreator<ViewModels.DocumentState, Dossiers.Contracts.V1.Document.Enums.DocumentState>
        _documentStateCreator;
    /// <summary>
    /// Maps a contract activity type to the view-model type; a failure here is logged per activity
    /// in GetDocumentActivities rather than thrown.
    /// </summary>
    private readonly ICreator<Dossiers.Contracts.V1.Document.Enums.DocumentActivityType, ViewModels.DocumentActivityType>
        _activityTypeCreator;
    /// <summary>
    /// Used together with the IdP tenant creator only by GetMonitorFiltersAsync, to build the
    /// tenant filter options.
    /// </summary>
    private readonly ICreator<VirtualTenantFilterViewModelCreatorSource, VirtualTenantFilterViewModel> _virtualTenantFilterCreator;
    private readonly ICreator<IdPTenantFilterViewModelCreatorSource, IdPTenantFilterViewModel> _idpTenantFilterCreator;
    /// <summary>
    /// Written to only when an activity type cannot be mapped.
    /// </summary>
    private readonly ILogger<DocumentService> _logger;

    public DocumentService(
        IDownstreamApiHandler downstreamApiHandler,
        ICreator<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, DocumentListItemViewModel>
            documentListItemCreator,
        ICreator<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto, DocumentViewModel> documentCreator,
        ICreator<DocumentState, Dossiers.Contracts.V1.Document.Enums.DocumentState>
            documentStateCreator,
        ILogger<DocumentService> logger,
        ICreator<Dossiers.Contracts.V1.Document.Enums.DocumentActivityType, ViewModels.DocumentActivityType>
            activityTypeCreator,
        ICreator<VirtualTenantFilterViewModelCreatorSource, VirtualTenantFilterViewModel> virtualTenantFilterCreator,
        ICreator<IdPTenantFilterViewModelCreatorSource, IdPTenantFilterViewModel> idpTenantFilterCreator)
    {
        _downstreamApiHandler = downstreamApiHandler;
        _documentListItemCreator = documentListItemCreator;
        _documentCreator = documentCreator;
        _documentStateCreator = documentStateCreator;
        _logger = logger;
        _activityTypeCreator = activityTypeCreator;
        _virtualTenantFilterCreator = virtualTenantFilterCreator;
        _idpTenantFilterCreator = idpTenantFilterCreator;
    }

    /// <summary>
    /// Returns one page of list rows plus a PageModel built from the downstream Total and
    /// PageAmount, with paging defaults of 10 rows on page 0.
    /// </summary>
    public async Task<(IReadOnlyCollection<DocumentListItemViewModel>, PageModel)> GetDocumentsByDossierId(
        int dossierId,
        Guid? subsetId = null,
        string? orderByFieldName = null,
        bool? orderAscending = null,
        string? searchTerm = null,
        List<DocumentState>? states = null,
        List<Guid>? selectedSubsets = null,
        List<string>? selectedTags = null,
        List<SubsetListItemViewModel>? availableSubsets = null,
        int pageSize = 10,
        int pageNumber = 0,
        bool onlyWithPageComments = false)
    {
        var endpoint = $"api/dossiers/v1/document/GetByDossierId";

        // Stays null unless Removed is among the selected states, so an unfiltered request sends
        // no removed flag at all rather than false.
        bool? isRemoved = null;
        List<Dossiers.Contracts.V1.Document.Enums.DocumentState>? mappedStates = null;

        // A null or empty list leaves both filters null. Selecting only Removed gives isRemoved =
        // true and an empty, not null, mappedStates list; selecting Removed plus one other state
        // gives isRemoved = true and a one-element list.
        if (states is { Count: > 0 })
        {
            // Deferred LINQ: the async lambdas do not run until Task.WhenAll enumerates the
            // sequence below, and at that point the creator calls run concurrently.
            var nonRemovedStateTasks = states
                .Where(x => x != DocumentState.Removed)
                .Select(async vmState => await _documentStateCreator.CreateAsync(vmState));

            if (states.Any(x => x == DocumentState.Removed))
            {
                isRemoved = true;
            }

            // Task.WhenAll returns its results in input order, so mappedStates keeps the order of
            // the selected states minus Removed.
            mappedStates = (await Task.WhenAll(nonRemovedStateTasks)).ToList();
        }

        var dtoModel = new GetDocumentsByDossierIdPortalQuery
        {
            DossierId = dossierId,
            SubsetId = subsetId,
            OrderByFieldName = orderByFieldName,
            OrderAscending = orderAscending,
            SearchTerm = searchTerm,
            States = mappedStates,
            Tags = selectedTags,
            Subsets = selectedSubsets,
            IsRemoved = isRemoved,
            PageSize = pageSize,
            Page = pageNumber,
            OnlyWithPageComments = onlyWithPageComments,
        };

        var response =
            await _downstreamApiHandler.GetAsync<GetDocumentsByDossierIdPortalQuery, Dossiers.Contracts.V1.Document.Dto.GetDocumentsResult>(dtoModel, endpoint);

        var documentResult = new List<DocumentListItemViewModel>();

        // A missing response or document list yields an empty page with PageModel(0, 0), so
        // callers never receive null.
        if (response is null || response.Documents is null)
        {
            return (documentResult, new PageModel(0, 0));
        }

        // Maps rows one at a time, awaiting each, so the output keeps the order the server
        // returned.
        foreach (var document in response.Documents)
        {
            documentResult.Add(await _documentListItemCreator.CreateAsync(document));
        }

        return (documentResult, new PageModel(response.Total, response.PageAmount));
    }

    public async Task<DocumentViewModel?> GetDocumentById(Guid documentId)
    {
        var endpoint = $"api/dossiers/v1/document/GetById";

        var query = new GetDocumentByIdQuery
        {
            DocumentId = documentId
        };

        var document = await _downstreamApiHandler.GetAsync<GetDocumentByIdQuery, Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto>(query, endpoint);

        // A null DTO from the handler is passed through as a null view model instead of throwing.
        if (document is not null)
        {
            return await _documentCreator.CreateAsync(document);
        }

        return null;
    }

    public async Task<string[]> GetUsedTagsByDossierId(int dossierId)
    {
        var endpoint = $"api/dossiers/v1/document/GetUsedTagsByDossierId";

        var dtoModel = new GetUsedDocumentTagsByDossierIdQuery
        {
            DossierId = dossierId
        };

        var response = await _downstreamApiHandler.GetAsync<GetUsedDocumentTagsByDossierIdQuery, Dossiers.Contracts.V1.Document.Dto.GetTagsResponseDto>(dtoModel, endpoint);

        // Falls back to an empty array so callers can enumerate the result without a null check.
        if (response?.Tags is not null)
        {
            return response.Tags;
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Uploads one file as multipart form data and drives the file's state: Uploading before the
    /// POST, then Completed, or Failed for any exception, including one thrown before the Uploading
    /// state is set.
    /// </summary>
    public async Task CreateDocument(int dossierId, IObservableUploadFile file, Guid? subsetId)
    {
        var endpoint = "api/dossiermanager/v1/document";

        try
        {
            var formData = new MultipartFormDataContent();
            // Wraps the file's read stream together with its progress handler, so bytes sent
            // during the POST are reported back to the file object.
            var contentObserver = new ObservableStreamContent(file.OpenReadStream(), 4096, file.GetProgressHandler());

            // A missing or whitespace-only MIME type falls back to the generic binary type
            // application/octet-stream.
            if (string.IsNullOrWhiteSpace(file.Type))
            {
                contentObserver.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            else
            {
                contentObserver.Headers.ContentType = new MediaTypeHeaderValue(file.Type);
            }

            file.SetState(UploadFileStates.Uploading, "Uploading file please wait...");


            // The disposition name must equal the form field name used in formData.Add below,
            // "Document.FormFile"; FileName carries the user's file name downstream.
            contentObserver.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "Document.FormFile",
                FileName = file.Name
            };

            formData.Add(contentObserver, "Document.FormFile");
            // An int formatted with an explicit culture uses the general format, which has no
            // group separators, so 1234 is sent as "1234".
            formData.Add(new StringContent(dossierId.ToString(new CultureInfo("nl-NL"))), "Document.DossierId");

            if (subsetId.HasValue)
            {
                // The subset field is left out entirely when no subset is given; a Guid is written
                // in its default hyphenated form.
                formData.Add(new StringContent(subsetId.Value.ToString()), "Document.SubsetId");
            }

            var response = await _downstreamApiHandler.PostAsync<MultipartFormDataContent, CreateDocumentResponseDto>(formData, endpoint);

            if (response is not null)
            {
                // An upload counts as successful only when the server returns a document id; a
                // response without one falls through to the exception below.
                if (response.DocumentId != null)
                {
                    file.SetState(UploadFileStates.Completed, "File successfully uploaded!");

                    return;
                }
            }

            // Reached when the response is null or has no DocumentId. The catch below marks the
            // file Failed with this message.
            throw new HttpRequestException("Response from server was empty.");
        }
        catch (Exception exception)
        {
            // Stores the exception message on the file so the upload UI can show why it failed.
            file.SetState(UploadFileStates.Failed, exception.Message);
            // Rethrows with the original stack, so callers still see the failure after the file
            // state has been updated.
            throw;
        }
    }

    public async Task<DownloadableFile> DownloadFile(Guid documentId, ViewModels.FileType fileType)
    {
        var endpoint = $"api/dossiermanager/v1/document/GetFile";

        // The file type is converted between the two enums by numeric value, so the view-model and
        // contract members must keep the same underlying values.
        var query = new GetDocumentFileQuery
        {
            DocumentId = documentId,
            FileType = (Brateria.DossierManager.Contracts.V1.Document.Enums.FileType)fileType
        };

        var response = await _downstreamApiHandler.GetFileAsync(query, endpoint);

        // Throws instead of returning null, so callers always get a file or an exception.
        if (response is null)
        {
            throw new HttpRequestException("No file was returned.");
        }

        return response;
    }

    /// <summary>
    /// The comment, tags and file-name updates all follow one pattern: a PATCH whose result is not
    /// inspected.
    /// </summary>
    public async Task UpdateComment(Guid documentId, string comment)
    {
        var endpoint = $"api/dossiers/v1/document/Comment";

        var dtoModel = new UpdateDocumentCommentCommand
        {
            Document = new UpdateDocumentCommentRequestDto
            {
                DocumentId = documentId,
                Comment = comment
            }
        };

        await _downstreamApiHandler.PatchAsync(dtoModel, endpoint);
    }

    public async Task UpdateTags(Guid documentId, string[] tags)
    {
        var endpoint = $"api/dossiers/v1/document/Tags";

        var dtoModel = new UpdateDocumentTagsCommand
        {
            Document = new UpdateDocumentTagsRequestDto
            {
                DocumentId = documentId,
                Tags = tags
            }
        };

        await _downstreamApiHandler.PatchAsync(dtoModel, endpoint);
    }

    public async Task UpdateFileName(Guid documentId, string fileName)
    {
        var endpoint = "api/dossiers/v1/document/FileName";

        var dtoModel = new UpdateDocumentFileNameCommand
        {
            Document = new UpdateDocumentFileNameRequestDto
            {
                DocumentId = documentId,
                FileName = fileName
            }
        };

        await _downstreamApiHandler.PatchAsync(dtoModel, endpoint);
    }

    /// <summary>
    /// Any non-null response counts as success and its contents are ignored; only a null response
    /// raises an error.
    /// </summary>
    public async Task AnonymizeDocument(Guid documentId, int dossierId)
    {
        var endpoint = "api/dossiermanager/v1/document/Anonymize";

        var dtoModel = new AnonymizeDocumentCommand
        {
            Document = new AnonymizeDocumentRequestDto
            {
                DocumentId = documentId,
                DossierId = dossierId
            }
        };

        var response = await _downstreamApiHandler.PostAsync<AnonymizeDocumentCommand, AnonymizeDocumentResponseDto>(dtoModel, endpoint);

        if (response is null)
        {
            throw new HttpRequestException("Error occurred.");
        }
    }

    /// <summary>
    /// Unlike the other list methods, a missing result here throws instead of returning an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyCollection<DocumentListItemViewModel>> GetDuplicates(Guid documentId, int dossierId)
    {
        var endpoint = "api/dossiers/v1/document/Duplicates";

        var query = new GetDuplicateDocumentsQuery
        {
            DocumentId = documentId,
            DossierId = dossierId
        };
        
        var result = new List<DocumentListItemViewModel>();

        var response = await _downstreamApiHandler.GetAsync<GetDuplicateDocumentsQuery, GetDuplicateDocumentsResponseDto>(query, endpoint);
        if (response?.Documents is null)
        {
            // Includes the requested document id and the response's string form in the message to
            // help trace which request failed.
            throw new HttpRequestException($"Error occurred document result is null, document Id of requested is: {documentId}. the response is: {response}");
        }

        foreach (var document in response.Documents)
        {
            result.Add(await _documentListItemCreator.CreateAsync(document));
        }

        return result;
    }

    /// <summary>
    /// Marks documents as removed with a refusal ground and a comment using PATCH on the dossiers
    /// route, whereas DeleteDocuments uses DELETE on the dossiermanager route.
    /// </summary>
    public async Task MarkDocumentsAsRemoved(IEnumerable<Guid> documentIds, int dossierId, string refusalGround, string comment, bool detachChildren)
    {
        const string endpoint = $"api/dossiers/v1/document/Remove";

        var command = new MarkDocumentsRemovedCommand
        {
            Documents = new MarkDocumentsRemovedRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId,
                RefusalGround = refusalGround,
                Comment = comment,
                DetachChildren = detachChildren
            }
        };

        await _downstreamApiHandler.PatchAsync(command, endpoint);
    }

    public async Task DeleteDocuments(List<Guid> documentIds, int dossierId, bool detachChildren = false)
    {
        var endpoint = $"api/dossiermanager/v1/document/Delete";

        var command = new DeleteDocumentsCommand
        {
            Documents = new DeleteDocumentsRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId
            }
        };

        // The typed delete response is awaited but discarded.
        await _downstreamApiHandler.DeleteAsync<DeleteDocumentsCommand, DeleteDocumentsResponseDto>(command, endpoint);
    }

    public async Task RestoreDocuments(IEnumerable<Guid> documentIds, int dossierId)
    {
        const string endpoint = $"api/dossiers/v1/document/Restore";

        var command = new RestoreDocumentsCommand
        {
            Documents = new RestoreDocumentsRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId
            }
        };

        await _downstreamApiHandler.PatchAsync(command, endpoint);
    }

    /// <summary>
    /// Returns the handler's export result directly, with no null check.
    /// </summary>
    public async Task<DownloadableFile> DownloadUserManual()
    {
        var endpoint = $"api/dossiermanager/v1/document/manual";

        var query = new GetUserManualCommand();

        return await _downstreamApiHandler.GetExportAsync<GetUserManualCommand>(query, endpoint);
    }

    /// <summary>
    /// Sends an empty query object as a POST and returns the markdown text from the response's
    /// Content field.
    /// </summary>
    public async Task<string> GetWhatsNewMarkdownContent()
    {
        var endpoint = $"api/dossiermanager/v1/document/whatsnew";

        var query = new GetWhatsNewQuery();

        var response = await _downstreamApiHandler.PostAsync<GetWhatsNewQuery, GetWhatsNewResponseDto>(query, endpoint);

        return response.Content;
    }

    /// <summary>
    /// The move details are passed through unchanged, together with the dossier they belong to.
    /// </summary>
    public async Task UpdateDocumentOrder(List<DocumentMoveDetail> documentsToMove, int dossierId)
    {
        var endpoint = "api/dossiers/v1/document/Move";

        var command = new MoveDocumentsCommand
        {
            DossierId = dossierId,
            Documents = documentsToMove
        };

        await _downstreamApiHandler.PatchAsync(command, endpoint);
    }

    /// <summary>
    /// Sends the same request DTO shape as RecoverAndProcessFaultyDocument but expects no response
    /// body.
    /// </summary>
    public async Task RecoverFaultyDocument(List<Guid> documentIds, int dossierId)
    {
        const string endpoint = $"api/dossiers/v1/document/Recover";

        var command = new RecoverFaultyDocumentsCommand
        {
            RequestData = new RecoverFaultyDocumentsRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId
            }
        };

        await _downstreamApiHandler.PatchAsync(command, endpoint);
    }

    public async Task<ValidateDocumentsResponseDto> RecoverAndProcessFaultyDocument(
        List<Guid> documentIds,
        int dossierId)
    {
        const string endpoint = "api/dossiers/v1/document/RecoverAndProcess";

        var command = new RecoverAndProcessFaultyDocumentsCommand
        {
            RequestData = new RecoverFaultyDocumentsRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId
            }
        };

        var response = await _downstreamApiHandler
            .PatchAsync<RecoverAndProcessFaultyDocumentsCommand, ValidateDocumentsResponseDto>(command, endpoint);

        // A null validation response becomes an InvalidOperationException, so the return value is
        // never null.
        return response ?? throw new InvalidOperationException("Recover and process response is required.");
    }

    public async Task RedirectToValidationFailed(int dossierId, Guid groupId)
    {

        var endpoint = $"api/dossiermanager/v1/document/RedirectToValidationFailed";
        var command = new RedirectToValidationFailedCommand
        {
            DossierId = dossierId,
            GroupId = groupId
        };

        // The typed response is awaited but discarded; callers learn of failure only through
        // exceptions from the handler.
        await _downstreamApiHandler.PostAsync<RedirectToValidationFailedCommand, RedirectToValidationFailedResponseDto>(command, endpoint);
    }

    public async Task<IReadOnlyCollection<DocumentListItemViewModel>> GetSimilarDocumentsById(Guid documentId, int dossierId)
    {
        var endpoint = $"api/dossiers/v1/document/Similars";

        var query = new GetDocumentMLTResultsQuery
        {
            DocumentId = documentId,
            DossierId = dossierId
        };

        var response = await _downstreamApiHandler.GetAsync<GetDocumentMLTResultsQuery, IEnumerable<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto>>(query, endpoint);

        var result = new List<DocumentListItemViewModel>();

        // A null response becomes an empty list; otherwise each DTO is mapped in server order.
        if (response is null)
        {
            return result;
        }

        foreach (var document in response)
        {
            result.Add(await _documentListItemCreator.CreateAsync(document));
        }

        return result;
    }

    /// <summary>
    /// Wraps the dossier id in a request DTO inside a command and posts it to the dossier Compare
    /// route, returning the handler's result as is.
    /// </summary>
    public async Task<CompareDocumentsByDossierIdResponseDto> CompareDocuments(int dossierId)
    {
        const string endpoint = $"api/dossiers/v1/dossier/Compare";

        var request = new CompareDocumentsByDossierIdRequestDto
        {
            DossierId = dossierId,
        };

        var command = new CompareDocumentsByDossierIdCommand()
        {
            DossierToCompare = request
        };

        return await _downstreamApiHandler.PostAsync<CompareDocumentsByDossierIdCommand, CompareDocumentsByDossierIdResponseDto>(command, endpoint);
    }

    public async Task<CompareDocumentsJobState?> GetCompareJobState(int dossierId)
    {
        var endpoint = "api/dossiers/v1/dossier/CompareJob";

        var query = new GetCompareJobStateQuery
        {
            DossierId = dossierId,
        };

        var response = await _downstreamApiHandler
            .GetAsync<GetCompareJobStateQuery, GetCompareJobStateDto>(query, endpoint);

        // JobState is nullable, so a null result from this method can mean the server reported no
        // job state.
        return response.JobState;
    }

    /// <summary>
    /// Sends the target lock state rather than asking the server to flip it, so repeating a call
    /// with the same value gives the same outcome.
    /// </summary>
    public async Task ToggleLocked(Guid documentId, int dossierid, bool toLocked)
    {

        var endpoint = $"api/dossiers/v1/document/Lock";

        var dtoModel = new UpdateDocumentLockCommand
        {
            Document = new UpdateDocumentLockRequestDto
            {
                DocumentId = documentId,
                DossierId = dossierid,
                ToLocked = toLocked
            }
        };

        await _downstreamApiHandler.PatchAsync(dtoModel, endpoint);
    }

    /// <summary>
    /// Fetches the documents related to the given ids, without paging, using the same filters as
    /// the list page; OrderAscending is sent as SortAscending.
    /// </summary>
    public async Task<List<DocumentListItemViewModel>> GetDocumentHierarchyByDocumentIds(
        List<Guid> documentIds,
        int dossierId,
        bool allDocuments,
        string searchTerm,
        Guid? subsetId,
        List<DocumentState>? states,
        List<Guid> subsets,
        List<string> tags,
        string OrderByFieldName,
        bool? OrderAscending,
        bool onlyWithPageComments = false)
    {
        var endpoint = $"api/dossiers/v1/document/GetHierarchyByIds";

        // Same state-splitting rule as in GetDocumentsByDossierId: Removed becomes IsRemoved =
        // true and the other states go through the state creator.
        bool? isRemoved = null;
        List<Dossiers.Contracts.V1.Document.Enums.DocumentState>? mappedStates = null;

        if (states is { Count: > 0 })
        {
            var nonRemovedStateTasks = states
                .Where(x => x != DocumentState.Removed)
                .Select(async vmState => await _documentStateCreator.CreateAsync(vmState));

            if (states.Any(x => x == DocumentState.Removed))
            {
                isRemoved = true;
            }

            mappedStates = (await Task.WhenAll(nonRemovedStateTasks)).ToList();
        }

        var query = new GetDocumentHierarchyFromDocumentIdsQuery
        {
            DocumentIds = documentIds,
            DossierId = dossierId,
            AllDocuments = allDocuments,
            SearchTerm = searchTerm,
            SubsetId = subsetId,
            States = mappedStates,
            Subsets = subsets,
            Tags = tags,
            IsRemoved = isRemoved,
            OrderByFieldName = OrderByFieldName,
            SortAscending = OrderAscending,
            OnlyWithPageComments = onlyWithPageComments,
        };

        var response =
            await _downstreamApiHandler.GetAsync<GetDocumentHierarchyFromDocumentIdsQuery, List<Dossiers.Contracts.V1.Document.Dto.GetDocumentResponseDto>>(query, endpoint);

        var documentsResponse = new List<DocumentListItemViewModel>();

        // A null response gives an empty list rather than null.
        if (response is null)
        {
            return documentsResponse;
        }

        foreach (var document in response)
        {
            documentsResponse.Add(await _documentListItemCreator.CreateAsync(document));
        }

        return documentsResponse;
    }

    public async Task<List<ActivityViewModel>> GetDocumentActivities(
        int dossierId,
        Guid documentId,
        string? fromTimestamp = null,
        string? untilTimestamp = null,
        string? sortOrder = null)
    {
        // The timestamp and sort strings are passed through without parsing or validation.
        const string endpoint = "api/dossiermanager/v1/document/activities";

        var query = new GetDocumentActivitiesQuery
        {
            DossierId = dossierId,
            DocumentId = documentId,
            FromTimestamp = fromTimestamp,
            UntilTimestamp = untilTimestamp,
            SortOrder = sortOrder
        };

        var response = await _downstreamApiHandler.GetAsync<GetDocumentActivitiesQuery, Dossiers.Contracts.V1.Document.Dto.GetDocumentActivitiesResponseDto>(query, endpoint);

        if (response?.Activities is null)
        {
            return new List<ActivityViewModel>();
        }

        // Sized to the response count, which is an upper bound, because activities whose type
        // cannot be mapped are skipped.
        var activities = new List<ActivityViewModel>(response.Activities.Count);
        foreach (var activity in response.Activities)
        {
            // A failed type mapping drops only that one activity, so the returned list can be
            // shorter than the server's list without the whole call failing.
            try
            {
                var mappedType = await _activityTypeCreator.CreateAsync(activity.Type);

                activities.Add(new ActivityViewModel
                {
                    Id = activity.Id,
                    TimeStamp = activity.TimeStamp,
                    UserName = activity.UserName,
                    IpAddress = activity.IpAddress,
                    Type = mappedType
                });
            }
            catch (Exception exception)
            {
                _logger.LogError(
                    exception,
                    "Error mapping document activity type for document {DocumentId} activity {ActivityId} with type value {TypeValue}",
                    documentId,
                    activity.Id,
                    activity.Type);
            }
        }

        return activities;
    }
    /// <summary>
    /// Unlike the document list queries, states are cast straight to the contract enum by numeric
    /// value, Removed is not split out, and null filter lists stay null.
    /// </summary>
    public async Task<(List<MonitorDocumentViewModel> Documents, PageModel PageModel)> GetMonitorDocumentsAsync(
        int pageSize,
        int pageNumber,
        string? searchTerm = null,
        List<DocumentState>? states = null,
        List<DocumentState>? processStates = null,
        List<DocumentState>? errorStates = null,
        List<Guid>? virtualTenantIds = null,
        List<Guid>? idpTenantIds = null)
    {
        const string endpoint = "api/dossiers/v1/document/monitorDocuments";

        var query = new GetMonitorDocumentsQuery
        {
            PageSize = pageSize,
            Page = pageNumber,
            SearchTerm = searchTerm,
            States = states?.Select(s => (Dossiers.Contracts.V1.Document.Enums.DocumentState)s).ToList(),
            ProcessStates = processStates?.Select(s => (Dossiers.Contracts.V1.Document.Enums.DocumentState)s).ToList(),
            ErrorStates = errorStates?.Select(s => (Dossiers.Contracts.V1.Document.Enums.DocumentState)s).ToList(),
            VirtualTenantIds = virtualTenantIds,
            IdpTenantIds = idpTenantIds
        };

        var response = await _downstreamApiHandler
            .GetAsync<GetMonitorDocumentsQuery, Dossiers.Contracts.V1.Document.Dto.MonitorDocumentsResult>(
                query,
                endpoint);

        var documents = new List<MonitorDocumentViewModel>();

        if (response?.Documents is not null)
        {
            foreach (var doc in response.Documents)
            {
                // Null names and extensions become empty strings; the optional process and error
                // states stay null when absent, and unknown state values become Error.
                documents.Add(new MonitorDocumentViewModel
                {
                    DocumentId = doc.DocumentId,
                    DocumentNumber = doc.DocumentNumber,
                    DossierId = doc.DossierId,
                    DocumentName = doc.DocumentName ?? string.Empty,
                    State = MapToDocumentState((int)doc.State),
                    ProcessState = doc.ProcessState.HasValue ? MapToDocumentState((int)doc.ProcessState.Value) : null,
                    ErrorState = doc.ErrorState.HasValue ? MapToDocumentState((int)doc.ErrorState.Value) : null,
                    SystemNote = doc.SystemNote,
                    ProcessId = doc.ProcessId,
                    IdPTenantName = doc.IdPTenantName,
                    IdPTenantId = doc.IdPTenantId,
                    VirtualTenantName = doc.VirtualTenantName,
                    VirtualTenantId = doc.VirtualTenantId,
                    IsAttachment = doc.IsAttachment,
                    OriginalFileExtension = doc.OriginalFileExtension ?? string.Empty
                });
            }
        }

        // With no response the page model is (0, 0), matching the empty document list.
        var pageModel = new PageModel(
            response?.Total ?? 0,
            response?.PageAmount ?? 0);

        return (documents, pageModel);
    }

    public async Task<(
        List<DocumentState> States,
        List<DocumentState> ProcessStates,
        List<DocumentState> ErrorStates,
        List<VirtualTenantFilterViewModel> VirtualTenants,
        List<IdPTenantFilterViewModel> IdPTenants
        )> GetMonitorFiltersAsync()
    {
        const string endpoint = "api/dossiers/v1/document/monitorFilters";

        // The filter endpoint takes no query parameters, so null is passed as the query object.
        var filtersResponse = await _downstreamApiHandler
            .GetAsync<object, Dossiers.Contracts.V1.Document.Dto.MonitorFilterResponseDto>(null!, endpoint);

        // Each state list falls back to an empty list when the response or that list is missing;
        // values with no enum member become Error.
        var states = filtersResponse?.States?
            .Select(i => MapToDocumentState((int)i))
            .ToList() ?? new List<DocumentState>();

        var processStates = filtersResponse?.ProcessStates?
            .Select(i => MapToDocumentState((int)i))
            .ToList() ?? new List<DocumentState>();

        var errorStates = filtersResponse?.ErrorStates?
            .Select(i => MapToDocumentState((int)i))
            .ToList() ?? new List<DocumentState>();


        // AsTask converts each creator result so Task.WhenAll can run all tenant mappings
        // concurrently; WhenAll keeps the response order.
        var virtualTenants = filtersResponse?.VirtualTenants is not null
            ? (await Task.WhenAll(filtersResponse.VirtualTenants
                .Select(vt => _virtualTenantFilterCreator.CreateAsync(new VirtualTenantFilterViewModelCreatorSource()
                {
                    Id = vt.Id,
                    Name = vt.Name
                }).AsTask()))).ToList()
            : new List<VirtualTenantFilterViewModel>();

        var idpTenants = filtersResponse?.IdPTenants is not null
            ? (await Task.WhenAll(filtersResponse.IdPTenants
                .Select(idp => _idpTenantFilterCreator.CreateAsync(new IdPTenantFilterViewModelCreatorSource()
                {
                    Id = idp.Id,
                    Name = idp.Name
                }).AsTask()))).ToList()
            : new List<IdPTenantFilterViewModel>();

        return (states, processStates, errorStates, virtualTenants, idpTenants);
    }

    public async Task<DocumentOriginalHierarchyResponseDto> GetDocumentOriginalHierarchyById(Guid documentId)
    {
        const string endpoint = "api/dossiers/v1/document/GetOriginalHierarchyById";

        var query = new GetDocumentOriginalHierarchyQuery { DocumentId = documentId };
        // The handler's result is returned without a null check.
        var response = await _downstreamApiHandler
            .GetAsync<GetDocumentOriginalHierarchyQuery, DocumentOriginalHierarchyResponseDto>(query, endpoint);

        return response;
    }

    /// <summary>
    /// Casts an integer to DocumentState only if a member with that value exists; any other value,
    /// for example 999 when no member has it, becomes Error, so unknown downstream states still
    /// display.
    /// </summary>
    private static DocumentState MapToDocumentState(int value)
    {
        return Enum.IsDefined(typeof(DocumentState), value)
            ? (DocumentState)value
            : DocumentState.Error;
    }
}
