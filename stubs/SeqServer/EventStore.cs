// Stand-in for a Seq log server: in-memory event store (CLEF ingestion, ordering, paging); not the vendor's code.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SeqServer;

public sealed class StoredEvent
{
    public required string Id { get; init; }
    public required long Sequence { get; init; }
    public required DateTimeOffset Timestamp { get; init; }
    public required string Level { get; init; }
    public required string MessageTemplate { get; init; }
    public string? Exception { get; init; }
    /// <summary>Event properties in the order they were received.</summary>
    public required List<KeyValuePair<string, JsonNode?>> Properties { get; init; }
    public Dictionary<string, string> Renderings { get; init; } = [];

    public JsonNode? GetProperty(string name) =>
        Properties.FirstOrDefault(p => p.Key == name) is { Key: not null } p ? p.Value : null;

    public bool HasProperty(string name) => Properties.Any(p => p.Key == name);

    public string EventType
    {
        get
        {
            // Seq derives the event type from a hash of the message template.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(MessageTemplate));
            return "$" + Convert.ToHexString(hash, 0, 4);
        }
    }

    public string RenderMessage()
    {
        var sb = new StringBuilder();
        foreach (var token in MessageTemplateParser.Parse(MessageTemplate))
        {
            if (token.PropertyName == null)
            {
                sb.Append(token.Text);
            }
            else if (Renderings.TryGetValue(token.PropertyName, out var rendered))
            {
                sb.Append(rendered);
            }
            else if (HasProperty(token.PropertyName))
            {
                var value = GetProperty(token.PropertyName);
                sb.Append(value == null ? "null" : value.ToJsonString());
            }
            else
            {
                sb.Append(token.Text);
            }
        }
        return sb.ToString();
    }

    public JsonObject ToJson(bool render)
    {
        var properties = new JsonArray();
        foreach (var (name, value) in Properties)
        {
            properties.Add(new JsonObject { ["Name"] = name, ["Value"] = value?.DeepClone() });
        }

        var tokens = new JsonArray();
        foreach (var token in MessageTemplateParser.Parse(MessageTemplate))
        {
            tokens.Add(token.PropertyName == null
                ? new JsonObject { ["Text"] = token.Text }
                : new JsonObject { ["PropertyName"] = token.PropertyName, ["RawText"] = token.Text });
        }

        var json = new JsonObject
        {
            ["Timestamp"] = Timestamp.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture),
            ["Properties"] = properties,
            ["MessageTemplateTokens"] = tokens,
            ["EventType"] = EventType,
            ["Level"] = Level,
            ["Id"] = Id,
            ["Links"] = new JsonObject { ["Self"] = "api/events/" + Id, ["Group"] = "api/events/resources" },
        };
        if (Exception != null)
        {
            json["Exception"] = Exception;
        }
        if (render)
        {
            json["RenderedMessage"] = RenderMessage();
        }
        return json;
    }
}

public sealed class EventStore
{
    private readonly object _gate = new();
    private readonly List<StoredEvent> _events = [];
    private long _sequence;

    /// <summary>
    /// Reads compact log event format: one JSON object a line, with @t, @mt/@m, @l, @x, @r and the
    /// properties as the other members (a leading @@ stands for a single @).
    /// </summary>
    public int IngestClef(string body)
    {
        var parsed = new List<StoredEvent>();
        foreach (var rawLine in body.Split('\n'))
        {
            var line = rawLine.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            if (JsonNode.Parse(line) is not JsonObject obj)
            {
                throw new FormatException("Each CLEF line must be a JSON object.");
            }
            parsed.Add(FromClef(obj));
        }
        Add(parsed);
        return parsed.Count;
    }

    /// <summary>
    /// Reads the older raw JSON format: {"Events":[{"Timestamp","Level","MessageTemplate","Properties":{...},"Exception"}]}.
    /// </summary>
    public int IngestRawJson(string body)
    {
        var parsed = new List<StoredEvent>();
        var events = (JsonNode.Parse(body) as JsonObject)?["Events"] as JsonArray ?? [];
        foreach (var node in events)
        {
            if (node is not JsonObject obj)
            {
                continue;
            }
            var props = new List<KeyValuePair<string, JsonNode?>>();
            if (obj["Properties"] is JsonObject p)
            {
                props.AddRange(p.Select(kv => new KeyValuePair<string, JsonNode?>(kv.Key, kv.Value?.DeepClone())));
            }
            var renderings = new Dictionary<string, string>();
            parsed.Add(NewEvent(
                ParseTimestamp(obj["Timestamp"]?.GetValue<string>()),
                obj["Level"]?.GetValue<string>() ?? "Information",
                obj["MessageTemplate"]?.GetValue<string>() ?? "",
                obj["Exception"]?.GetValue<string>(),
                props,
                renderings));
        }
        Add(parsed);
        return parsed.Count;
    }

    private StoredEvent FromClef(JsonObject obj)
    {
        string? timestamp = null, template = null, message = null, level = null, exception = null;
        var props = new List<KeyValuePair<string, JsonNode?>>();
        var renderings = new Dictionary<string, string>();
        JsonArray? renderingValues = null;

        foreach (var (key, value) in obj)
        {
            switch (key)
            {
                case "@t": timestamp = value?.GetValue<string>(); break;
                case "@mt": template = value?.GetValue<string>(); break;
                case "@m": message = value?.GetValue<string>(); break;
                case "@l": level = value?.GetValue<string>(); break;
                case "@x": exception = value?.GetValue<string>(); break;
                case "@r": renderingValues = value as JsonArray; break;
                // Here @i, @tr and @sp are read and dropped, while Seq keeps them, using @i as the
                // event type and @tr and @sp as the trace and span ids.
                case "@i":
                case "@tr":
                case "@sp":
                    break;
                default:
                    var name = key.StartsWith("@@", StringComparison.Ordinal) ? key[1..] : key;
                    if (!key.StartsWith('@') || key.StartsWith("@@", StringComparison.Ordinal))
                    {
                        props.Add(new(name, value?.DeepClone()));
                    }
                    break;
            }
        }

        // A message without a template is kept as a template with its braces escaped.
        template ??= (message ?? "").Replace("{", "{{").Replace("}", "}}");

        if (renderingValues != null)
        {
            // @r holds the renderings of the tokens that have a format, in template order.
            var formatted = MessageTemplateParser.Parse(template).Where(t => t.PropertyName != null && t.Format != null).ToList();
            for (var i = 0; i < formatted.Count && i < renderingValues.Count; i++)
            {
                renderings[formatted[i].PropertyName!] = renderingValues[i]?.GetValue<string>() ?? "";
            }
        }

        return NewEvent(ParseTimestamp(timestamp), level ?? "Information", template, exception, props, renderings);
    }

    private StoredEvent NewEvent(DateTimeOffset timestamp, string level, string template, string? exception,
        List<KeyValuePair<string, JsonNode?>> props, Dictionary<string, string> renderings)
    {
        var seq = Interlocked.Increment(ref _sequence);
        return new StoredEvent
        {
            Id = "event-" + seq.ToString("x16", CultureInfo.InvariantCulture),
            Sequence = seq,
            Timestamp = timestamp,
            Level = level,
            MessageTemplate = template,
            Exception = exception,
            Properties = props,
            Renderings = renderings,
        };
    }

    private static DateTimeOffset ParseTimestamp(string? value)
    {
        if (value == null)
        {
            return DateTimeOffset.UtcNow;
        }
        return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
    }

    private void Add(List<StoredEvent> events)
    {
        lock (_gate)
        {
            _events.AddRange(events);
        }
    }

    public StoredEvent? Find(string id)
    {
        lock (_gate)
        {
            return _events.FirstOrDefault(e => e.Id == id);
        }
    }

    /// <summary>
    /// Newest first, as the event stream is read. afterId continues after that event, startAtId starts at it.
    /// </summary>
    public List<StoredEvent> Query(FilterExpression? filter, DateTimeOffset? from, DateTimeOffset? to,
        string? afterId, string? startAtId, int count)
    {
        List<StoredEvent> snapshot;
        lock (_gate)
        {
            snapshot = [.. _events];
        }

        IEnumerable<StoredEvent> ordered = snapshot
            .OrderByDescending(e => e.Timestamp.UtcTicks)
            .ThenByDescending(e => e.Sequence);

        var anchorId = afterId ?? startAtId;
        if (anchorId != null)
        {
            var list = ordered.ToList();
            var index = list.FindIndex(e => e.Id == anchorId);
            ordered = index < 0 ? [] : list.Skip(afterId != null ? index + 1 : index);
        }

        return ordered
            .Where(e => from == null || e.Timestamp >= from)
            .Where(e => to == null || e.Timestamp < to)
            .Where(e => filter == null || filter.IsMatch(e))
            .Take(count)
            .ToList();
    }
}
