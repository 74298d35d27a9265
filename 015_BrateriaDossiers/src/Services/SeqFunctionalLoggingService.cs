using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Attributes;
using Brateria.Dossiers.Domain.Abstractions;
using Seq.Api;
using Seq.Api.Model.Events;
using Seq.Api.Model.Shared;
using Brateria.Core.Settings;
using Brateria.Core.Constants;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Logging.Abstractions;
using Brateria.Core.Logging.Common;
using Microsoft.Extensions.Configuration;
using Brateria.Dossiers.Domain.Entities;
namespace Brateria.Dossiers.Services;

/// <summary>
/// Reads historical log events from Seq and writes processed data to database 
/// </summary>
[ScopedLifetime]
public class SeqFunctionalLoggingService: IFunctionalLoggingService, IDisposable
{
    private readonly SeqConnection _connection;
    private readonly IDossierLoggingRepository _dossierLoggingRepository;
    private readonly string _dossierManagerApiQueryFilter;
    public SeqFunctionalLoggingService(SeqSettings seqSettings, IConfiguration configuration, IDossierLoggingRepository dossierLoggingRepository)
    {
        _dossierLoggingRepository = dossierLoggingRepository;
        _connection = new SeqConnection(seqSettings.Uri, seqSettings.ApiKeyToken);
        var applicationName = configuration.GetValue<string>("Application:Name");

        if (applicationName == null) 
        {
            throw new RequiredPropertyIsNullException(nameof(applicationName));
        }
       // Every query is scoped to this application's events, and the name is inserted into the Seq
       // filter unescaped.
       _dossierManagerApiQueryFilter = $"Application = '{applicationName}'";
    }

    /// <summary>
    /// Groups log events from Seq based on message template and username,
    /// using a rolling time window based on last timestamp and max duration.
    /// </summary>
    public async Task<List<Log>> ComposeLogs(int dossierId, DateTime? fromTimestamp = null)
    {
        // The dossier filter is appended to the application filter, so events of other
        // applications are never read.
        string filter = $"{_dossierManagerApiQueryFilter} AND DossierId={dossierId}";

        if (fromTimestamp.HasValue)
        {
            var fromUtc = fromTimestamp.Value.ToString("o");
            // Round-trip format keeps the Kind offset. The bound is inclusive, so the event at the
            // last stored timestamp is read again.
            filter += $" AND @Timestamp >= DateTime('{fromUtc}')";
        }

        var events = _connection.Events.EnumerateAsync(filter: filter);

        var groups = new List<SeqLogGroup>();
        var result = new List<Log>();

        await foreach (var seqEvent in events)
        {
            var messageTemplate = CreateTemplate(seqEvent.MessageTemplateTokens);
            var template = IdentifyTemplate(messageTemplate);
            // Events whose template has no known log event type are ignored entirely.
            if (template == null)
            {
                continue;
            }
            template.Map(seqEvent);

            // Timestamp is assumed present and parseable, and a null or malformed value throws. It is
            // kept in UTC, the kind the database's timestamp column takes.
            var timestamp = DateTime.Parse(seqEvent.Timestamp!, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
            // Events without a UserName property are attributed to "System".
            var userName = seqEvent.Properties?.FirstOrDefault(p => p.Name == "UserName")?.Value?.ToString() ?? "System";

            if (LoggingTemplatesConstants.GroupedLogs.Contains(messageTemplate))
            {
                Guid? subsetId = null;

                // For subset actions: read SubsetId when available.
                if (messageTemplate == "[DossierId={DossierId}] Successfully added documents to subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}" ||
                    messageTemplate == "[DossierId={DossierId}] Successfully removed documents from subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}")
                {
                    var subsetRaw = seqEvent.Properties?.FirstOrDefault(p => p.Name == "SubsetId")?.Value?.ToString();
                    // An unparseable or missing SubsetId leaves it null rather than failing.
                    subsetId = Guid.TryParse(subsetRaw, out var parsed) ? parsed : null;
                }

                // A group matches on the same template and user within one minute of its latest
                // event. Events 0:00, 0:50 and 1:40 form one group, because the window rolls with
                // each new event. Groups are never closed, so any later matching event within a
                // minute of the last one is still joined.
                var group = groups.FirstOrDefault(g =>
                    g.Type == messageTemplate &&
                    g.Username == userName &&
                    Math.Abs((timestamp - g.LastTimestamp).TotalMinutes) <= 1);

                if (group == null)
                {
                    // SubsetId is taken from the group's first event, and later events in the
                    // group do not change it.
                    group = new SeqLogGroup
                    {
                        Type = messageTemplate,
                        Username = userName,
                        SubsetId = subsetId,
                        MinTimeStamp = timestamp,
                        LastTimestamp = timestamp
                    };
                    groups.Add(group);
                }

                group.Logs.Add(template);
                group.LastTimestamp = timestamp;
                group.MinTimeStamp = group.MinTimeStamp < timestamp
                    ? group.MinTimeStamp
                    : timestamp;
            }
            else
            {
                // Ungrouped events become one history entry each, with count 1.
                result.Add(Log.Create(dossierId,  timestamp, template.GetMessageTemplate(1, userName)));
            }
        }
        
        foreach (var group in groups)
        {
            result.Add(Log.Create(dossierId, group.MinTimeStamp, group.GetMessage()));
        }

        // Grouped entries are added last, so sorting restores chronological order.
        return [.. result.OrderBy(x => x.TimeStamp)];

    }

    /// <summary>
    /// Retrieves the timestamp of the last log of given dossierId where this log was created
    /// Store transformed logs in database
    /// </summary>  
    [AutoDeleteAfterSuccess(hours: 0, minutes: 10, seconds: 0)]
    public async Task ComposeAndInsert(int dossierId)
    {
        var lastLog = await _dossierLoggingRepository.GetLastLog(dossierId);

        // With no stored log everything is read. Otherwise reading resumes from the last stored
        // timestamp, inclusive.
        var logs = await ComposeLogs(dossierId, lastLog?.TimeStamp);
        await _dossierLoggingRepository.InsertLogs(dossierId, logs);
    }

    /// <summary>
    /// Retrieves the message template, not the raw message,
    /// such that logs can be correctly grouped/transformed
    /// </summary>
    public static string CreateTemplate(List<MessageTemplateTokenPart> tokens)
    {
        var sb = "";

        foreach (var token in tokens)
        {
            if (token.PropertyName != null)
            {
                // Properties are rendered as {Name} so the result equals the constant templates
                // used for matching and grouping.
                sb += $"{{{token.PropertyName}}}";
            }
            else
            {
                sb += token.Text;
            }
        }
        return sb;
    }

    public void Dispose()
    {
        _connection.Dispose();
        // Tell the GC that the finalizer is no longer needed.
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Identifies a seq log event and transforms it into an idetifiable log event.
    /// </summary>
    private static ILogEvent<EventEntity>? IdentifyTemplate(string templateMessage)
    {
        return SeqLogEventFactory.CreateLogEvent(templateMessage);
    }
}
