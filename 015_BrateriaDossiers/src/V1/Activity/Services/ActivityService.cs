using System.Globalization;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Activities;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Activity.Services;

/// <summary>
/// Service responsible for handling and publishing activities related to documents.
/// </summary>
[ScopedLifetime]
public class ActivityService : IActivityService
{
    private readonly IActivityRepository _activityRepository;
    private readonly IDocumentRepository _documentRepository;
    private readonly ISeqService _seqService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ActivityRegistry _activityRegistry;
    private readonly ILogger<ActivityService> _logger;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityService"/> class.
    /// </summary>
    /// <param name="activityRepository">The repository for handling activity data.</param>
    /// <param name="documentRepository">Repository for document-related data storage and retrieval.</param>
    /// <param name="seqService">The service for interacting with the Seq logging system.</param>
    /// <param name="httpContextAccessor">Provides access to the current HttpContext for obtaining information such as user names.</param>
    /// <param name="logger">Logger instance used to log errors or other relevant events During activity handling and publishing.</param>
    /// <param name="activityRegistry">Registry containing payload types and their versions.</param>
    /// <exception cref="ArgumentNullException">Thrown when one or more dependencies are null.</exception>
    public ActivityService(IActivityRepository activityRepository, IDocumentRepository documentRepository, ISeqService seqService, IHttpContextAccessor httpContextAccessor, ILogger<ActivityService> logger, ActivityRegistry activityRegistry)
    {
        _activityRepository = activityRepository ?? throw new ArgumentNullException(nameof(activityRepository));
        _seqService = seqService ?? throw new ArgumentNullException(nameof(seqService));
        _documentRepository = documentRepository ?? throw new ArgumentNullException(nameof(documentRepository));
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Unlike the other dependencies, the registry is not null-checked here, so a null registry
        // only surfaces when a payload overload calls ResolveInfo.
        _activityRegistry = activityRegistry;
    }
    
    /// <summary>
    /// Asynchronously publishes a document activity.
    /// </summary>
    /// <param name="activity">The document activity to be published.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public async Task PublishActivity(DocumentActivity activity)
    {
        // Timestamps are stored as Western European local time, not UTC; every publish overload
        // repeats this conversion so stored entries stay in one zone.
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");

        // The caller's user name is kept when set; only an empty one is filled from the request.
        UpdateUsername(activity);

        activity.IpAddress = "placeholder";
        activity.TimeStamp = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZoneInfo);
        
        await _activityRepository.SaveAsync(activity);
    }

    /// <summary>
    /// Fills the user name only when it is null or empty, so callers can record actions on behalf
    /// of another user.
    /// </summary>
    private void UpdateUsername(DocumentActivity activity)
    {
        if (!string.IsNullOrEmpty(activity.UserName))
        {
            return;
        }

        activity.UserName = GetUserName();
    }

    public async Task PublishActivity<TPayload>(
        DocumentActivity activity,
        TPayload payload) where TPayload : IPayload
    {
        var timeZoneInfo =
            TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");

        UpdateUsername(activity);
        activity.IpAddress = "placeholder";
        activity.TimeStamp =
            TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZoneInfo);

        // The version comes from the registry for the declared generic type, while PayloadType
        // below uses the runtime type, so a derived payload records its own type name with the
        // base type's version.
        var (_, version) = _activityRegistry.ResolveInfo(typeof(TPayload));

        activity.PayloadVersion = version;
        activity.PayloadType = payload.GetType().FullName;
        // The payload is serialized with default System.Text.Json options.
        activity.PayloadJson = JsonSerializer.Serialize(payload);

        await _activityRepository.SaveAsync(activity);
    }


    /// <summary>
    /// Each activity gets its own timestamp inside the loop, so entries in one batch can differ by
    /// the time the loop takes.
    /// </summary>
    public async Task PublishActivities(IEnumerable<DocumentActivity> activities)
    {
        var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");

        var ipAddress = "placeholder";
        
        // Materialized once so the stamped instances are the same ones handed to SaveManyAsync.
        var documentActivities = activities.ToList();
        foreach (var activity in documentActivities)
        {
            UpdateUsername(activity);

            activity.IpAddress = ipAddress;
            activity.TimeStamp = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZoneInfo);
        }
        
        
        await _activityRepository.SaveManyAsync(documentActivities);
    }
    
    /// <summary>
    /// Asynchronously publishes a collection of document activities with an additional payload for each activity.
    /// </summary>
    /// <param name="items">
    /// An enumerable collection of tuples containing the document activity and its associated payload to be published.
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation of publishing the activities.
    /// </returns>
    public async Task PublishActivities<TPayload>(
        IEnumerable<(DocumentActivity, TPayload)> items)
        where TPayload : IPayload
    {
        var timeZoneInfo =
            TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time");

        var ipAddress = "placeholder";
        var itemList = items.ToList();

        // An empty batch returns before the registry lookup and the repository call.
        if (itemList.Count == 0)
        {
            return;
        }

        // Alle payloads hebben hetzelfde type in deze overload
        var (_, version) = _activityRegistry.ResolveInfo(typeof(TPayload));

        foreach (var (activity, payload) in itemList)
        {
            UpdateUsername(activity);

            activity.IpAddress = ipAddress;
            activity.TimeStamp =
                TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZoneInfo);
            activity.PayloadVersion = version;
            activity.PayloadType = payload.GetType().FullName;
            activity.PayloadJson = JsonSerializer.Serialize(payload);
        }

        // Only the activities are saved; payloads reach storage through the serialized fields set
        // above.
        await _activityRepository.SaveManyAsync(itemList.Select(t => t.Item1));
    }

    
    /// <summary>
    /// Retrieves a collection of document activities associated with a specified dossier and optionally filters them by date or document ID.
    /// </summary>
    /// <param name="dossierId">The ID of the dossier to retrieve activities for.</param>
    /// <param name="fromTimestamp">Optional start date for filtering the activities.</param>
    /// <param name="untilTimestamp">Optional end date for filtering the activities.</param>
    /// <param name="documentId">Optional ID of the document to filter the activities by.</param>
    /// <param name="sortAscending">Whether the activities are sorted by timestamp in ascending order.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of <see cref="DocumentActivity"/> objects that match the specified criteria.</returns>
    public async Task<List<DocumentActivity>> GetActivitiesAsync(
        int dossierId,
        DateTime? fromTimestamp = null,
        DateTime? untilTimestamp = null,
        Guid? documentId = null,
        bool sortAscending = false)
    {
        // Although optional in the signature, documentId is required here, since the document
        // lookup and the Seq filter depend on it.
        if (documentId == null) throw new ArgumentNullException(nameof(documentId));

        var document = await _documentRepository.GetDocumentByIdAsync(documentId.Value);
        
        List<DocumentActivity> dbActivities = new();
        List<DocumentActivity> seqActivities = new();
        
        // A document already marked SeqSynced reads only the database; Seq is queried at most
        // until the first run that completes without an exception, after which the flag is
        // persisted below.
        if (document != null && document.SeqSynced == true)
        {
            dbActivities = await _activityRepository.GetAsync(dossierId, fromTimestamp, untilTimestamp, documentId, sortAscending)
                           ?? new List<DocumentActivity>();
        }
        else if (document != null)
        {
            // retrieve database activities
            dbActivities = await _activityRepository.GetAsync(dossierId, fromTimestamp, untilTimestamp, documentId, sortAscending)
                           ?? new List<DocumentActivity>();
            
            // supplement with activities from Seq
            if (documentId != null)
            {
                // Seq filter expression: DossierId compared as a number, DocumentId as a quoted
                // string.
                var filter = $"DossierId={dossierId} AND DocumentId='{documentId.Value}'";

                try
                {
                    var seqEvents = await _seqService.GetSeqEventsByFilterAsync(filter, fromTimestamp);

                    if (seqEvents != null && seqEvents.Count > 0)
                    {
                        foreach (var evt in seqEvents)
                        {
                            var dossierIdStr = evt.Properties?
                                .FirstOrDefault(p => p.Name == "DossierId")?.Value?.ToString();

                            var documentIdStr = evt.Properties?
                                .FirstOrDefault(p => p.Name == "DocumentId")?.Value?.ToString();

                            // When a property is missing or does not parse, the requested ids are
                            // used instead, so the entry still matches this dossier and document.
                            var parsedDossierId = dossierId;
                            var parsedDocumentId = documentId.Value;

                            if (int.TryParse(dossierIdStr, out var dParsedDossierId))
                            {
                                parsedDossierId = dParsedDossierId;
                            }

                            if (Guid.TryParse(documentIdStr, out var gParsedDocumentId))
                            {
                                parsedDocumentId = gParsedDocumentId;
                            }

                            // Unrecognized source contexts give null, which falls back to
                            // Anonymized below.
                            var type = MapSeqMessageToActivityType(evt.Properties?
                                .FirstOrDefault(p => p.Name == "SourceContext")?.Value?.ToString());

                            // The Seq timestamp is read as UTC and converted to Western European
                            // local time, the zone database timestamps are stored in; the
                            // duplicate check compares both in that zone.
                            var timeStamp = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(evt.Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal), TimeZoneInfo.FindSystemTimeZoneById("W. Europe Standard Time")); // timestamp is of type string; example "2025-11-25T17:45:22.1377340Z"

                            // Events without a UserName property are attributed to "System",
                            // capitalized unlike the "system" fallback in GetUserName, though the
                            // duplicate check ignores case.
                            var user = evt.Properties?
                                           .FirstOrDefault(p => p.Name == "UserName")?.Value?.ToString()
                                       ?? "System";

                            // IpAddress is set to the same text the publish methods store, which
                            // the duplicate check compares case-insensitively with the stored value.
                            var seqAct = new DocumentActivity
                            {
                                DossierId = parsedDossierId,
                                DocumentId = parsedDocumentId,
                                TimeStamp = timeStamp,
                                UserName = user,
                                Type = type ?? DocumentActivityType.Anonymized,
                                IpAddress = "placeholder"
                            };

                            // query may have overlaps, due to time based approach of extracting Seq events. Therefore we need to check whether an activity already exists in the list of db activities.
                            var alreadyExists = dbActivities.Any(dbAct =>
                                dbAct.DossierId == seqAct.DossierId
                                && dbAct.DocumentId == seqAct.DocumentId
                                && dbAct.TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) == seqAct.TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                                && string.Equals(dbAct.UserName, seqAct.UserName, StringComparison.OrdinalIgnoreCase)
                                && dbAct.Type == seqAct.Type
                                && string.Equals(dbAct.IpAddress ?? "", seqAct.IpAddress ?? "", StringComparison.OrdinalIgnoreCase)
                            );

                            // Duplicates are matched on ids, Western European time truncated to whole seconds
                            // (e.g. 17:45:22.1377 and 17:45:22.9 match), user, type and IP
                            // address.
                            if (!alreadyExists)
                            {
                                seqActivities.Add(seqAct);
                            }
                        }
                    }
                    else
                    {
                        _logger.LogDebug(
                            "No Seq events found for filter {Filter}. Returning only DB activities.",
                            filter);
                    }

                    // update document
                    document.SeqSynced = true;
                    // Marking the document synced only after a successful query means an exception
                    // below leaves it unsynced, so the next call queries Seq again.
                    await _documentRepository.UpdateDocumentAsync(document);
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 from Seq is treated as no events, but the document stays unsynced.
                    _logger.LogDebug(
                      "Seq returned 404 for filter {Filter}. Treating as no events.",
                      filter);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and the database results are still returned, so
                    // a Seq outage never fails the request.
                    _logger.LogError(
                        ex,
                        "Unexpected exception while retrieving information from Seq for filter {Filter}. Returning only DB activities.",
                        filter);
                }
            }
        }
        
        // merge and sort
        var combined = dbActivities.Concat(seqActivities).ToList();

        // The combined list is sorted again because Seq entries are appended after the
        // repository's ordered results.
        combined = sortAscending
            ? combined.OrderBy(a => a.TimeStamp).ToList()
            : combined.OrderByDescending(a => a.TimeStamp).ToList();
        
        return combined;
    }
    
    /// <summary>
    /// Maps the given source context from Seq to a corresponding DocumentActivityType.
    /// </summary>
    /// <param name="sourceContext">The source context to map. It is analyzed to determine the appropriate activity type based on its content.</param>
    /// <returns>The mapped <see cref="DocumentActivityType"/> representing the activity type associated with the source context, or <c>null</c> if no recognized activity type is identified.</returns>
    private static DocumentActivityType? MapSeqMessageToActivityType(string? sourceContext = null)
    {
        // Checks run in order and the first substring match wins, so a name containing two handler
        // names maps to the earlier one.
        if (!string.IsNullOrEmpty(sourceContext))
        {
            if (sourceContext.Contains("UpdateDocumentFileNameCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.FileNameUpdated;
            
            if (sourceContext.Contains("UpdateDocumentCommentCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.CommentUpdated;
            
            if (sourceContext.Contains("UpdateDocumentStateCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.StateUpdated;
            
            // Both single and bulk delete handlers map to Deleted; matching is case-insensitive
            // substring, not an exact name.
            if (sourceContext.Contains("DeleteDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase) ||
                sourceContext.Contains("DeleteDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Deleted;
            
            if (sourceContext.Contains("CreateDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase) ||
                sourceContext.Contains("CreateChildDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Created;
            
            if (sourceContext.Contains("UpdateDocumentHashCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.HashUpdated;
            
            if (sourceContext.Contains("UpdateDocumentLockCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.LockUpdated;
            
            if (sourceContext.Contains("UpdateDocumentMetadataCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.MetadataUpdated;
            
            if (sourceContext.Contains("AnonymizeDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Anonymized;
            
            if (sourceContext.Contains("UpdateDocumentTagsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.TagsUpdated;
            
            if (sourceContext.Contains("FinalizeTransactionCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.TransactionFinalized;
            
            if (sourceContext.Contains("UnlockDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Unlocked;
            
            if (sourceContext.Contains("RevalidateDocumentCommandHandler",
                    StringComparison.OrdinalIgnoreCase) ||
                sourceContext.Contains("RevalidateDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.ReValidated;
            
            if (sourceContext.Contains("ManualValidationReadyCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.ManualValidationReady;
            
            if (sourceContext.Contains("UpdateProcessIdCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.ProcessIdUpdated;
            
            if (sourceContext.Contains("DetachDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Detached;
            
            if (sourceContext.Contains("RecoverFaultyDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Recovered;
            
            if (sourceContext.Contains("RestoreDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Restore;
            
            if (sourceContext.Contains("MoveDocumentsCommandHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Move;

            // Reads of a document's file through this query handler are recorded as Preview.
            if (sourceContext.Contains("GetFileByDocumentIdAndFileTypeQueryHandler",
                    StringComparison.OrdinalIgnoreCase))
                return DocumentActivityType.Preview;
        }
        
        return null;
    }
    
    /// <summary>
    /// Retrieves the UserName from the user claims via a HttpContext.
    /// </summary>
    /// <returns>The username if present, otherwise returns "system".</returns>
    private string GetUserName()
    {
        // Prefers the custom UserName claim, then the identity name; outside a request, or without
        // either, gives "system".
        var user = _httpContextAccessor.HttpContext?.User;
        return user?.FindFirst("UserName")?.Value
               ?? user?.Identity?.Name
               ?? "system";
    }
}
