/*
 * Runs an action over a set of documents while the given user holds locks on them, and also
 * exposes separate lock and unlock calls. ExecuteWithDocumentLocksAsync drives the sequence: it
 * checks that the documents are in a state allowed for validation, locks them and moves them to
 * Validating, publishes LockUpdated activities, runs the action on the documents that locked, and
 * releases locks in its finally block. Locking goes through UpdateLocks, which skips documents
 * that are already locked, in error or processing, and persists only the ones it locked. A
 * LockedException publishes failed lock activities and is rethrown as a ValidationException, while
 * any other exception moves every passed document to Error.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using DocumentActivityType = Brateria.Dossiers.Domain.Enums.DocumentActivityType;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class DocumentLockService(
    IDocumentStateService documentStateService,
    IActivityService activityService,
    IDocumentRepository documentRepository,
    Common.Crosscutting.Interfaces.ICreator<DocumentState, Domain.Enums.DocumentState>
        documentStateCreator,
    ILogger<DocumentLockService> logger
) : IDocumentLockService
{
    private readonly IDocumentStateService _documentStateService = documentStateService;
    private readonly IActivityService _activityService = activityService;
    private readonly IDocumentRepository _documentRepository = documentRepository;
    private readonly Common.Crosscutting.Interfaces.ICreator<DocumentState, Domain.Enums.DocumentState> _documentStateCreator = documentStateCreator;
    private readonly ILogger<DocumentLockService> _logger = logger;
    /// <summary>
    /// Document states from which validation may start; GuardAgainstInvalidState checks each
    /// document's current state against this list and prints the list in its error messages.
    /// </summary>
    private readonly List<Domain.Enums.DocumentState> _allowedValidationStates = [
            Domain.Enums.DocumentState.Anonymized,
            Domain.Enums.DocumentState.Saved,
            Domain.Enums.DocumentState.ValidationReady
    ];

    public async Task<T> ExecuteWithDocumentLocksAsync<T>(
        User user,
        ICollection<Domain.Entities.Document> documents, 
        Func<ICollection<Domain.Entities.Document>, Task<T>> action,
        CancellationToken cancellationToken
    )
    {
        // The finally block runs on success and failure alike, so every id in documents goes to
        // ReleaseLock, including documents that did not lock during this call.
        try
        {
            // Validate documents before acquiring locks
            await GuardAgainstInvalidState(documents);

            // Acquire locks for all documents
            var lockedDocuments = await AcquireLocks(documents, user);

            // Publish activities for successful locks
            await PublishLockActivities(lockedDocuments, true);

            // Execute the validation of documents
            var result = await action(lockedDocuments);

            return result;
        }
        catch (LockedException ex)
        {
            // Publish failed lock activities for all documents
            await PublishLockActivities(documents, false, ex);


            // The LockedException is not passed on as an inner exception; its details appear only
            // in the failed-lock warnings from PublishLockActivities, and this message lists every
            // passed document id, not just the contended ones.
            throw new ValidationException(
                $"Failed to acquire lock for documents with IDs: {string.Join(", ", documents.Select(d => d.Id))}. " +
                $"The documents are likely locked by another process. Please try again later."
            );
        }
        catch (Exception ex)
        {
            // Reached for anything but LockedException, including the InvalidOperationException
            // from GuardAgainstInvalidState and exceptions from action; every passed document is
            // moved to Error first, then the bare throw rethrows the original exception with its
            // stack trace.
            await SetErrorState(documents, ex);
            throw;
        }
        finally
        {
            // Ensure all locks are released
            await ReleaseLock(
                documents.Select(d => d.Id),
                user
            );
        }
    }

    /// <summary>
    /// Returns one entry per document id, true when the document was locked for this user and false
    /// when it was skipped; a missing or null entry in documentStates locks the document without
    /// changing its state.
    /// </summary>
    public async Task<Dictionary<Guid, bool>> LockDocuments(ICollection<Domain.Entities.Document> documents, Dictionary<Guid, DocumentState?> documentStates, User user)
    {
        var result = await UpdateLocks(documents, documentStates, user);

        return result;
    }

    public async Task UnlockDocuments(IEnumerable<Guid> documentIds, User user)
    {
        await ReleaseLock(documentIds, user);
    }

    private async Task<Dictionary<Guid, bool>> UpdateLocks(ICollection<Domain.Entities.Document> documents, Dictionary<Guid, DocumentState?> documentStates, User user)
    {
        var results = new Dictionary<Guid, bool>();

        foreach (var document in documents)
        {
            // A document is refused if it has any locker, even the same user, or is in error or
            // processing; it gets no state transition and is not saved.
            if (document.LockedByUserId.HasValue || document.IsInError || document.IsProcessing)
            {
                LogDocumentLockFailure(document);
                // Dictionary.Add throws ArgumentException if two documents share an Id, so the
                // collection must hold distinct documents.
                results.Add(document.Id, false);
                continue; // Skip locked, error, or processing documents
            }

            // Handle state transitions
            if (documentStates.TryGetValue(document.Id, out var newState) && newState != null)
            {
                // The map holds the contract enum, which the creator turns into the domain state;
                // the transition runs before LockedByUserId is set.
                var domainState = await _documentStateCreator.CreateAsync(newState.Value);
                await _documentStateService.TransitionToState(document, domainState);
            }

            // Lock the document
            document.LockedByUserId = user.ExternalId;
            results.Add(document.Id, true);
        }

        // Only documents marked true are written, in one repository call; for example A, B and C
        // with B already locked give {A:true, B:false, C:true}, and only A and C are updated.
        var docsToUpdate = documents.Where(doc => results.TryGetValue(doc.Id, out var locked) && locked).ToList();

        if (docsToUpdate.Count > 0)
        {
            await _documentRepository.UpdateDocumentsAsync(docsToUpdate);
        }

        return results;
    }

    /// <summary>
    /// Picks the first matching reason in the same order as the check in UpdateLocks and logs one
    /// warning with the dossier and document ids; the last branch logs the raw error, process and
    /// state values.
    /// </summary>
    private void LogDocumentLockFailure(Domain.Entities.Document document)
    {
        if (document.LockedByUserId != null)
            _logger.LogWarning("[DossierId={DossierId}] Documents with Id {DocumentId} could not be locked, document is already locked by user with id {LockedByUserId}.",
                document.DossierId,
                document.DocumentId,
                document.LockedByUserId
            );
        else if (document.IsInError)
            _logger.LogWarning("[DossierId={DossierId}] Documents with Id {DocumentId} could not be locked, document is in error state.",
                document.DossierId,
                document.DocumentId
            );
        else if (document.IsProcessing)
            _logger.LogWarning("[DossierId={DossierId}] Documents with Id {DocumentId} could not be locked, document is in processing state.",
                document.DossierId,
                document.DocumentId
            );
        else
            _logger.LogWarning("[DossierId={DossierId}] Documents with Id {DocumentId} could not be locked, document is in a error or processing state, ErrorState: {ErrorState}, ProcessState: {ProcessState}, State: {DocumentState}.",
                document.DossierId,
                document.DocumentId,
                document.ErrorState,
                document.ProcessState,
                document.State
            );
    }

    private async Task GuardAgainstInvalidState(ICollection<Domain.Entities.Document> documents)
    {
        var invalidOperationExceptions = new List<InvalidOperationException>();
        foreach (var doc in documents)
        {
            // Each document's state is fetched through the state service, one await at a time.
            var docState = await _documentStateService.GetState(doc);

            if (!_allowedValidationStates.Contains(docState))
            {
                var ex = new InvalidOperationException(
                    $"Document with ID:{doc.Id} is in state {docState} which is not allowed for validation. " +
                    $"Allowed states are: {string.Join(", ", _allowedValidationStates)}"
                );
                invalidOperationExceptions.Add(ex);
                _logger.LogError(ex, "Invalid document state encountered.");
            }
        }
        
        // Throws only when every document is invalid: with two of three invalid, the errors are
        // logged and all three still go on to locking. An empty collection gives 0 equals 0 and
        // also throws.
        if (invalidOperationExceptions.Count.Equals(documents.Count))
        {
            throw new InvalidOperationException(
                $"Documents with ID {string.Join(", ", documents.Select(d => d.Id))} are in invalid states for validation. " +
                $"Allowed states are: {string.Join(", ", _allowedValidationStates)}");
        }
    }

    /// <summary>
    /// Every document is asked to move to Validating while being locked. Only the ones that locked
    /// are returned, in the order of the results dictionary.
    /// </summary>
    private async Task<ICollection<Domain.Entities.Document>> AcquireLocks(ICollection<Domain.Entities.Document> documents, User user)
    {
        DocumentState newState = DocumentState.Validating;
        // Every document gets the same Validating target; ToDictionary throws on duplicate Ids
        // before any lock is taken.
        var stateDictionary = documents.ToDictionary(d => d.Id, _ => (DocumentState?) newState);
        var results = await LockDocuments(documents, stateDictionary, user);
        var lockedDocuments = new List<Domain.Entities.Document>();

        foreach (var doc in results)
        {
            if (doc.Value)
            {
                // Maps each true entry back to its document by Id; the returned list holds only
                // these.
                var lockedDoc = documents.First(d => d.Id == doc.Key);
                _logger.LogInformation("[DossierId={DossierId}] Documents with Id {DocumentId} successfully locked.", lockedDoc.DossierId, lockedDoc.DocumentId);
                _logger.LogInformation("[DossierId={DossierId}] Succesfully updated document state to {DocumentState} from {OldDocumentState} for document {DocumentName} with id {DocumentId}.", lockedDoc.DossierId, newState, lockedDoc.State, lockedDoc.FileName, lockedDoc.Id);
                lockedDocuments.Add(lockedDoc);
            }
            else
            {
                _logger.LogWarning("Failed to acquire lock for document with ID:{DocumentId}. The document is likely locked by another process.", doc.Key);
            }
        }

        return lockedDocuments;
    }

    private async Task SetErrorState(ICollection<Domain.Entities.Document> documents, Exception ex)
    {
        // Each document is moved to Error and gets the exception message as its SystemNote; all of
        // them are then saved in one update, whether or not they were locked.
        foreach (var document in documents)
        {
            await _documentStateService.TransitionToState(document, Domain.Enums.DocumentState.Error);
            document.SystemNote = ex.Message;

            _logger.LogError("Validate document has failed for document: {DocumentId}. {Ex}", document.Id, ex);
        }

        await _documentRepository.UpdateDocumentsAsync(documents);
    }

    private async Task ReleaseLock(
        IEnumerable<Guid> documentIds,
        User user
    )
    {
        // The ids are sent with the user's ExternalId, the same value UpdateLocks stores in
        // LockedByUserId; the logged list is what the repository returns, not the requested ids.
        var unlockedDocuments = await _documentRepository.UnlockDocumentsUserIdAsync(documentIds, user.ExternalId);

        _logger.LogInformation(
            "User {UserId} unlocked documentIds {DocumentIds}",
            user.Id,
            string.Join(", ", unlockedDocuments)
        );
    }
    
    /// <summary>
    /// Publish lock activities for documents
    /// </summary>
    private async Task PublishLockActivities(
        IEnumerable<Domain.Entities.Document> documents,
        bool success,
        LockedException ex = null)
    {
        // Builds one LockUpdated activity per document, stamped with the current UTC time and
        // paired with a payload that carries the success flag.
        var activities = documents.Select(doc =>
        {
            var activity = new DocumentActivity
            {
                DossierId = doc.DossierId,
                DocumentId = doc.Id,
                TimeStamp = DateTime.UtcNow,
                Type = DocumentActivityType.LockUpdated,
            };

            // The warning is logged once per document, and only for failures that carry an
            // exception.
            if (!success && ex is not null)
            {
                _logger.LogWarning("Failed to acquire lock for document with ID:{DocumentId}, Exception: {Exception}", doc.Id, ex);
            }

            var payload = new LockUpdatedPayload(
                success: success
            );

            return (activity, payload);
        }).ToList();

        // ToList has already run the projection, so the warnings are logged before publishing, and
        // all activities go out in a single call.
        await _activityService.PublishActivities(activities);
    }
}
