// Stand-in for an Elasticsearch server: search, scroll contexts and the JSON shapes of their answers;
// not the vendor's code.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ElasticServer;

public sealed class ScrollContext
{
    public required List<JsonObject> Hits { get; init; }
    public required int PageSize { get; init; }
    public required double? MaxScore { get; init; }
    public int Position { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}

public sealed class SearchService(DocumentStore store)
{
    private const int MaxResultWindow = 10000;
    private readonly ConcurrentDictionary<string, ScrollContext> _scrolls = new();

    /// <summary>Runs a search over the indices of the expression; scroll (a keep-alive like "1m") opens a scroll context.</summary>
    public JsonObject Search(string? indexExpression, JsonObject body, IQueryCollection query)
    {
        var size = IntParam(query, "size") ?? (int?)body["size"] ?? 10;
        var from = IntParam(query, "from") ?? (int?)body["from"] ?? 0;
        var scroll = query["scroll"].FirstOrDefault();
        if (scroll == null && from + size > MaxResultWindow)
        {
            throw new ElasticException(400, "illegal_argument_exception",
                $"Result window is too large, from + size must be less than or equal to: [{MaxResultWindow}] but was [{from + size}].");
        }

        List<(StoredDocument Doc, double Score)> matches;
        lock (store.Gate)
        {
            var documents = store.Resolve(indexExpression).SelectMany(i => i.Documents.Values).ToList();
            var engine = new QueryEngine(documents);
            matches = documents
                .Select(d => (Doc: d, Score: engine.Evaluate(body["query"], d)))
                .Where(m => m.Score != null)
                .Select(m => (m.Doc, m.Score!.Value))
                .ToList();
        }

        var sortSpec = SortSpec(body["sort"] ?? (query["sort"].FirstOrDefault() is { } qs ? JsonValue.Create(qs) : null));
        var byScore = sortSpec.Count == 0 || sortSpec.Any(s => s.Field == "_score");
        var ordered = Sort(matches, sortSpec);
        double? maxScore = byScore && matches.Count > 0 ? matches.Max(m => m.Score) : null;
        var hits = ordered.Select(m => Hit(m.Doc, byScore ? m.Score : null, sortSpec, body["_source"])).ToList();

        var result = Envelope(matches.Count, maxScore);
        if (scroll != null)
        {
            var id = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            // A from given together with scroll is ignored here, and the first page starts at hit
            // 0; Elasticsearch instead rejects a scroll request whose from is above zero.
            var context = new ScrollContext { Hits = hits, PageSize = size, MaxScore = maxScore, Position = size, ExpiresAt = DateTimeOffset.UtcNow + KeepAlive(scroll) };
            _scrolls[id] = context;
            result["_scroll_id"] = id;
            ((JsonObject)result["hits"]!)["hits"] = new JsonArray([.. hits.Take(size)]);
        }
        else
        {
            ((JsonObject)result["hits"]!)["hits"] = new JsonArray([.. hits.Skip(from).Take(size)]);
        }
        return result;
    }

    /// <summary>Returns the next page of a scroll context and extends its keep-alive.</summary>
    public JsonObject Scroll(string? scrollId, string? keepAlive)
    {
        RemoveExpired();
        if (scrollId == null || !_scrolls.TryGetValue(scrollId, out var context))
        {
            throw new ElasticException(404, "search_context_missing_exception", $"No search context found for id [{scrollId}]");
        }
        lock (context)
        {
            if (keepAlive != null)
            {
                context.ExpiresAt = DateTimeOffset.UtcNow + KeepAlive(keepAlive);
            }
            var page = context.Hits.Skip(context.Position).Take(context.PageSize).Select(h => (JsonObject)h.DeepClone()).ToList();
            context.Position += page.Count;
            var result = Envelope(context.Hits.Count, context.MaxScore);
            result["_scroll_id"] = scrollId;
            ((JsonObject)result["hits"]!)["hits"] = new JsonArray([.. page]);
            return result;
        }
    }

    public int ClearScroll(IEnumerable<string> ids)
    {
        var freed = 0;
        foreach (var id in ids)
        {
            if (id == "_all")
            {
                freed += _scrolls.Count;
                _scrolls.Clear();
            }
            else if (_scrolls.TryRemove(id, out _))
            {
                freed++;
            }
        }
        return freed;
    }

    private void RemoveExpired()
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var (id, context) in _scrolls)
        {
            if (context.ExpiresAt < now)
            {
                _scrolls.TryRemove(id, out _);
            }
        }
    }

    /// <summary>Time units d, h, m, s, ms, micros, nanos, as in "1m" or "30s".</summary>
    public static TimeSpan KeepAlive(string value)
    {
        var units = new (string Suffix, double Ms)[] { ("nanos", 1e-6), ("micros", 1e-3), ("ms", 1), ("s", 1000), ("m", 60000), ("h", 3600000), ("d", 86400000) };
        foreach (var (suffix, ms) in units)
        {
            if (value.EndsWith(suffix, StringComparison.Ordinal) &&
                double.TryParse(value[..^suffix.Length], NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
            {
                return TimeSpan.FromMilliseconds(n * ms);
            }
        }
        throw new ElasticException(400, "illegal_argument_exception", $"failed to parse setting [scroll] with value [{value}] as a time value");
    }

    private static int? IntParam(IQueryCollection query, string name) =>
        int.TryParse(query[name].FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static List<(string Field, bool Descending)> SortSpec(JsonNode? node)
    {
        var result = new List<(string, bool)>();
        IEnumerable<JsonNode?> items = node switch { null => Array.Empty<JsonNode?>(), JsonArray a => a, _ => new[] { node } };
        foreach (var item in items)
        {
            switch (item)
            {
                case JsonValue v:
                    foreach (var part in v.ToString().Split(','))
                    {
                        var pieces = part.Split(':');
                        result.Add((pieces[0], pieces.Length > 1 ? pieces[1] == "desc" : pieces[0] == "_score"));
                    }
                    break;
                case JsonObject o:
                    foreach (var (field, spec) in o)
                    {
                        var order = spec is JsonObject so ? so["order"]?.ToString() : spec?.ToString();
                        result.Add((field, order == null ? field == "_score" : order == "desc"));
                    }
                    break;
            }
        }
        return result;
    }

    private static List<(StoredDocument Doc, double Score)> Sort(List<(StoredDocument Doc, double Score)> matches,
        List<(string Field, bool Descending)> spec)
    {
        if (spec.Count == 0)
        {
            spec = [("_score", true)];
        }
        var list = matches.ToList();
        list.Sort((a, b) =>
        {
            foreach (var (field, descending) in spec)
            {
                var cmp = field switch
                {
                    "_score" => a.Score.CompareTo(b.Score),
                    "_doc" => a.Doc.Order.CompareTo(b.Doc.Order),
                    _ => QueryEngine.Compare(QueryEngine.FieldValues(a.Doc.Source, field).FirstOrDefault(),
                                             QueryEngine.FieldValues(b.Doc.Source, field).FirstOrDefault()),
                };
                if (cmp != 0) return descending ? -cmp : cmp;
            }
            return a.Doc.Order.CompareTo(b.Doc.Order);
        });
        return list;
    }

    private static JsonObject Hit(StoredDocument doc, double? score, List<(string Field, bool Descending)> sortSpec, JsonNode? sourceFilter)
    {
        var hit = new JsonObject
        {
            ["_index"] = doc.Index,
            ["_id"] = doc.Id,
            ["_score"] = score,
        };
        if (doc.Routing != null)
        {
            hit["_routing"] = doc.Routing;
        }
        var source = FilterSource(doc.Source, sourceFilter);
        if (source != null)
        {
            hit["_source"] = source;
        }
        if (sortSpec.Count > 0)
        {
            hit["sort"] = new JsonArray([.. sortSpec.Select(s => s.Field switch
            {
                "_score" => JsonValue.Create(score),
                "_doc" => JsonValue.Create(doc.Order),
                _ => QueryEngine.FieldValues(doc.Source, s.Field).FirstOrDefault()?.DeepClone(),
            })]);
        }
        return hit;
    }

    /// <summary>_source: false, a field list, or {includes, excludes} (top-level field names).</summary>
    private static JsonObject? FilterSource(JsonObject source, JsonNode? filter)
    {
        if (filter is JsonValue v && v.TryGetValue<bool>(out var enabled))
        {
            return enabled ? (JsonObject)source.DeepClone() : null;
        }
        List<string>? includes = null, excludes = null;
        if (filter is JsonArray list)
        {
            includes = [.. list.Select(n => n!.ToString())];
        }
        else if (filter is JsonObject o)
        {
            includes = o["includes"] is JsonArray inc ? [.. inc.Select(n => n!.ToString())] : null;
            excludes = o["excludes"] is JsonArray exc ? [.. exc.Select(n => n!.ToString())] : null;
        }
        var copy = new JsonObject();
        foreach (var (name, value) in source)
        {
            // Names are matched exactly against top-level fields only, whereas Elasticsearch also
            // accepts wildcard patterns and dotted paths into nested objects in includes and
            // excludes.
            if ((includes == null || includes.Contains(name)) && (excludes == null || !excludes.Contains(name)))
            {
                copy[name] = value?.DeepClone();
            }
        }
        return copy;
    }

    /// <summary>
    /// In this stub, took is always 1 and _shards always shows one successful shard; Elasticsearch
    /// reports the measured milliseconds and the real shard counts. hits.total here is always the
    /// exact count with relation eq, while Elasticsearch by default stops counting at 10,000 and
    /// then reports gte.
    /// </summary>
    private static JsonObject Envelope(int total, double? maxScore) => new()
    {
        ["took"] = 1,
        ["timed_out"] = false,
        ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
        ["hits"] = new JsonObject
        {
            ["total"] = new JsonObject { ["value"] = total, ["relation"] = "eq" },
            ["max_score"] = maxScore,
            ["hits"] = new JsonArray(),
        },
    };
}
