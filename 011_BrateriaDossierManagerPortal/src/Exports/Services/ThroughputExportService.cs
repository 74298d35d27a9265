/*
 * Builds a JSON report of dossier throughput and metric snapshots and hands it to the browser as a
 * file. ExportAsync turns each selected dossier into a dictionary through CreateExportItem, so
 * only the sections enabled in the options appear as keys. Metric snapshots pass through
 * GetMetricSnapshots, a date filter taken from settings, and CreateSnapshot, which adds the
 * objects built by the Create helpers. The result is wrapped with a UTC export time and serialized
 * with shared options, whose converter writes each DateTime to at most millisecond precision. The
 * JSON text and a timestamped file name then go to a JavaScript function.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;
using Brateria.DossierManager.Portal.Core.Dossiers.Settings;

namespace Brateria.DossierManager.Portal.Exports.Services;

public sealed class ThroughputExportService(
    IJSRuntime jsRuntime,
    TimeProvider timeProvider,
    IOptions<DossierThroughputSelectionSettings> throughputSelectionOptions) : IThroughputExportService
{
    /// <summary>
    /// CamelCase renames only the wrapper's own properties. Dictionary keys keep their Dutch
    /// spelling, and JsonPropertyName attributes override the policy on the nested items. The
    /// converter also covers DateTime values boxed in the dictionaries and nullable DateTime
    /// properties.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        Converters = { new MillisecondPrecisionDateTimeJsonConverter() }
    };

    private readonly IJSRuntime _jsRuntime = jsRuntime;
    private readonly TimeProvider _timeProvider = timeProvider;
    /// <summary>
    /// Captured once when the service is built; its MetricsAvailableFrom sets the earliest snapshot
    /// date that is exported.
    /// </summary>
    private readonly DossierThroughputSelectionSettings _throughputSelectionSettings = throughputSelectionOptions.Value;

    public async Task ExportAsync(
        IReadOnlyCollection<DossierThroughputSelectionItem> dossiers,
        DossierManagementInformationOptions options)
    {
        // One clock reading feeds both the UTC timestamp inside the JSON and the local time in the
        // file name, so both describe the same moment; the name takes the form
        // rapportage-dossiers-yyyyMMdd-HHmmss.json in local time.
        var exportedAt = _timeProvider.GetLocalNow();
        var export = new DossierThroughputExport
        {
            ExportedAtUtc = exportedAt.UtcDateTime,
            Dossiers = dossiers
                .Select(item => CreateExportItem(item, options, _throughputSelectionSettings.MetricsAvailableFrom))
                .ToList()
        };

        var json = JsonSerializer.Serialize(export, _jsonOptions);
        var fileName = $"rapportage-dossiers-{exportedAt:yyyyMMdd-HHmmss}.json";

        // Needs a JavaScript function named downloadJsonFile on the page, which receives the file
        // name and the full JSON text.
        await _jsRuntime.InvokeVoidAsync("downloadJsonFile", fileName, json);
    }

    /// <summary>
    /// A dictionary, rather than a fixed class, lets disabled sections be left out as keys instead
    /// of appearing as null. Dossier number and name are always present.
    /// </summary>
    private static Dictionary<string, object?> CreateExportItem(
        DossierThroughputSelectionItem item,
        DossierManagementInformationOptions options,
        DateOnly? metricsAvailableFrom)
    {
        var exportItem = new Dictionary<string, object?>
        {
            ["dossiernummer"] = item.DossierId,
            ["dossiernaam"] = item.DossierName
        };

        // Inside this block, null values such as a missing end moment are still written as JSON
        // null, because the options do not ignore nulls.
        if (options.IncludeThroughput)
        {
            exportItem["startmoment"] = item.StartedAtUtc;
            exportItem["eindmoment"] = item.EndedAtUtc;
            exportItem["deadline"] = item.Deadline;
            exportItem["actueleStatus"] = item.Status;
            exportItem["totaleDoorlooptijdSeconden"] = item.TotalThroughputSeconds;
            exportItem["opmerking"] = item.Comment;
            exportItem["statusregels"] = item.StatusRows
                .Select(row => new DossierThroughputStatusHistoryExportItem
                {
                    Status = row.Status,
                    Start = row.Start,
                    End = row.End,
                    DurationSeconds = row.DurationSeconds,
                    Comment = row.Comment
                })
                .ToList();
        }

        // One snapshot list serves all three metric options, and CreateSnapshot decides which
        // sections each entry carries. Snapshots dated before the configured cutoff are dropped,
        // which can leave an empty list.
        if (options.IncludePageCounts || options.IncludeDocumentCounts || options.IncludeInvolvedUsers)
        {
            exportItem["momentopname"] = GetMetricSnapshots(item)
                .Where(metric => IsMetricAvailable(metric.MetricDate, metricsAvailableFrom))
                .Select(metric => CreateSnapshot(metric, options))
                .ToList();
        }

        return exportItem;
    }

    /// <summary>
    /// Prefers the full snapshot list. When it is empty, the single Metric is used as a one-item
    /// list, or an empty array when that is null too.
    /// </summary>
    private static IReadOnlyCollection<DossierManagementInformationMetricSelectionItem> GetMetricSnapshots(DossierThroughputSelectionItem item)
    {
        return item.MetricSnapshots.Count > 0
            ? item.MetricSnapshots
            : item.Metric is null
                ? Array.Empty<DossierManagementInformationMetricSelectionItem>()
                : [item.Metric];
    }

    private static Dictionary<string, object?> CreateSnapshot(
        DossierManagementInformationMetricSelectionItem metric,
        DossierManagementInformationOptions options)
    {
        // The date and the per-status document counts are written in every snapshot, whatever
        // options are set.
        var snapshot = new Dictionary<string, object?>
        {
            ["datum"] = metric.MetricDate,
            ["documentenPerStatus"] = CreateDocumentsPerStatus(metric)
        };

        if (options.IncludePageCounts)
        {
            snapshot["paginatelling"] = CreatePageCounts(metric);
        }

        if (options.IncludeDocumentCounts)
        {
            snapshot["documenttelling"] = CreateDocumentCounts(metric);
        }

        if (options.IncludeInvolvedUsers)
        {
            snapshot["betrokkenGebruikers"] = CreateInvolvedUsers(metric);
        }

        return snapshot;
    }

    /// <summary>
    /// A null metric gives null, which serializes as JSON null; otherwise the six status totals are
    /// copied under Dutch names.
    /// </summary>
    private static DossierDocumentsPerStatusExportItem? CreateDocumentsPerStatus(DossierManagementInformationMetricSelectionItem? metric)
    {
        return metric is null
            ? null
            : new DossierDocumentsPerStatusExportItem
            {
                TotalInNew = metric.TotalInNew,
                TotalValidationReady = metric.TotalValidationReady,
                TotalSaved = metric.TotalSaved,
                TotalError = metric.TotalError,
                TotalFailure = metric.TotalFailure,
                TotalAnonymized = metric.TotalAnonymized
            };
    }

    /// <summary>
    /// With no cutoff configured, every snapshot is kept. Otherwise the comparison is inclusive: a
    /// snapshot dated on the cutoff day is kept, and one dated the day before is dropped.
    /// </summary>
    private static bool IsMetricAvailable(DateOnly metricDate, DateOnly? metricsAvailableFrom)
    {
        return !metricsAvailableFrom.HasValue || metricDate >= metricsAvailableFrom.Value;
    }

    /// <summary>
    /// Same null handling as CreateDocumentsPerStatus, here copying the three page totals.
    /// </summary>
    private static DossierPageCountExportItem? CreatePageCounts(DossierManagementInformationMetricSelectionItem? metric)
    {
        return metric is null
            ? null
            : new DossierPageCountExportItem
            {
                TotalStartPages = metric.TotalStartPages,
                TotalRemovedPages = metric.TotalRemovedPages,
                TotalRemainingPages = metric.TotalRemainingPages
            };
    }

    /// <summary>
    /// Copies the five document totals; a null metric gives null.
    /// </summary>
    private static DossierDocumentCountExportItem? CreateDocumentCounts(DossierManagementInformationMetricSelectionItem? metric)
    {
        return metric is null
            ? null
            : new DossierDocumentCountExportItem
            {
                TotalOriginalDocuments = metric.TotalOriginalDocuments,
                TotalRemainingDocuments = metric.TotalRemainingDocuments,
                TotalDeduplicatedDocuments = metric.TotalDeduplicatedDocuments,
                TotalRemovedDocuments = metric.TotalRemovedDocuments,
                TotalPermanentlyDeletedDocuments = metric.TotalPermanentlyDeletedDocuments
            };
    }

    private static DossierInvolvedUsersExportItem? CreateInvolvedUsers(DossierManagementInformationMetricSelectionItem? metric)
    {
        return metric is null
            ? null
            : new DossierInvolvedUsersExportItem
            {
                TotalInvolvedUsers = metric.TotalInvolvedUsers
            };
    }

    /// <summary>
    /// Root of the JSON. CamelCase makes its properties exportedAtUtc and dossiers, and
    /// ExportedAtUtc has Kind Utc, so it is written with a Z suffix.
    /// </summary>
    private sealed class DossierThroughputExport
    {
        public required DateTime ExportedAtUtc { get; init; }

        public required IReadOnlyCollection<IReadOnlyDictionary<string, object?>> Dossiers { get; init; }
    }

    private sealed class DossierPageCountExportItem
    {
        [JsonPropertyName("startAantalPaginas")]
        public int TotalStartPages { get; init; }

        [JsonPropertyName("verwijderdePaginas")]
        public int TotalRemovedPages { get; init; }

        [JsonPropertyName("overgeblevenPaginas")]
        public int TotalRemainingPages { get; init; }
    }

    private sealed class DossierDocumentsPerStatusExportItem
    {
        [JsonPropertyName("nieuw")]
        public int TotalInNew { get; init; }

        [JsonPropertyName("klaarVoorValidatie")]
        public int TotalValidationReady { get; init; }

        [JsonPropertyName("opgeslagen")]
        public int TotalSaved { get; init; }

        [JsonPropertyName("fout")]
        public int TotalError { get; init; }

        [JsonPropertyName("uitval")]
        public int TotalFailure { get; init; }

        [JsonPropertyName("geanonimiseerd")]
        public int TotalAnonymized { get; init; }
    }

    private sealed class DossierDocumentCountExportItem
    {
        [JsonPropertyName("origineleDocumenten")]
        public int TotalOriginalDocuments { get; init; }

        [JsonPropertyName("overgeblevenDocumenten")]
        public int TotalRemainingDocuments { get; init; }

        [JsonPropertyName("ontdubbeldeDocumenten")]
        public int TotalDeduplicatedDocuments { get; init; }

        [JsonPropertyName("verwijderdeDocumenten")]
        public int TotalRemovedDocuments { get; init; }

        [JsonPropertyName("definitiefVerwijderdeDocumenten")]
        public int TotalPermanentlyDeletedDocuments { get; init; }
    }

    private sealed class DossierInvolvedUsersExportItem
    {
        [JsonPropertyName("aantal")]
        public int TotalInvolvedUsers { get; init; }
    }

    /// <summary>
    /// Written under statusregels. End and DurationSeconds may be null, and are then written as
    /// JSON null.
    /// </summary>
    private sealed class DossierThroughputStatusHistoryExportItem
    {
        [JsonPropertyName("status")]
        public required string Status { get; init; }

        [JsonPropertyName("start")]
        public required DateTime Start { get; init; }

        [JsonPropertyName("einde")]
        public DateTime? End { get; init; }

        [JsonPropertyName("duurSeconden")]
        public long? DurationSeconds { get; init; }

        [JsonPropertyName("opmerking")]
        public string? Comment { get; init; }
    }

    /// <summary>
    /// Write drops sub-millisecond ticks and leaves out the fraction when the millisecond part is
    /// zero. Read accepts whatever the standard reader parses.
    /// </summary>
    private sealed class MillisecondPrecisionDateTimeJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.GetDateTime();
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(FormatDateTime(TruncateToMilliseconds(value)));
        }

        /// <summary>
        /// Example: 10:15:30.1234567 has 4567 ticks beyond the whole millisecond, so subtracting
        /// them leaves 10:15:30.123.
        /// </summary>
        private static DateTime TruncateToMilliseconds(DateTime value)
            => value.AddTicks(-(value.Ticks % TimeSpan.TicksPerMillisecond));

        private static string FormatDateTime(DateTime value)
        {
            // Example: 10:15:30.0004 truncates to 10:15:30.000 and is written as 10:15:30 with no
            // fraction, while .123 keeps its three digits.
            var pattern = value.Millisecond == 0
                ? "yyyy-MM-dd'T'HH:mm:ss"
                : "yyyy-MM-dd'T'HH:mm:ss.fff";

            // UTC values get a literal Z, local values get their offset, such as +01:00, from the
            // zzz specifier, and unspecified values get no zone marker.
            return value.Kind switch
            {
                DateTimeKind.Utc => value.ToString(
                    pattern,
                    System.Globalization.CultureInfo.InvariantCulture) + "Z",
                DateTimeKind.Local => new DateTimeOffset(value).ToString(
                    pattern + "zzz",
                    System.Globalization.CultureInfo.InvariantCulture),
                _ => value.ToString(
                    pattern,
                    System.Globalization.CultureInfo.InvariantCulture)
            };
        }
    }
}
