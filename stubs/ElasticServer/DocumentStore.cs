// Stand-in for an Elasticsearch server: indices and documents kept in memory; not the vendor's code.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ElasticServer;

public sealed class StoredDocument
{
    public required string Index { get; init; }
    public required string Id { get; init; }
    public required JsonObject Source { get; set; }
    public string? Routing { get; set; }
    public long Version { get; set; }
    public long SeqNo { get; set; }
    /// <summary>Insertion order over all indices, used as the _doc order.</summary>
    public long Order { get; set; }
}

public sealed class IndexData
{
    public required string Name { get; init; }
    public Dictionary<string, StoredDocument> Documents { get; } = [];
    public long NextSeqNo { get; set; }
}

public sealed class ElasticException(int status, string type, string reason) : Exception(reason)
{
    public int Status { get; } = status;
    public string Type { get; } = type;
}

public sealed class DocumentStore
{
    private readonly Dictionary<string, IndexData> _indices = [];
    private long _order;

    public object Gate { get; } = new();

    public IReadOnlyCollection<IndexData> Indices => _indices.Values;

    public static void ValidateIndexName(string name)
    {
        // Only case, leading characters and forbidden characters are checked here; Elasticsearch
        // also refuses "." and "..", and names longer than 255 bytes.
        if (name.Length == 0 || name.StartsWith('_') || name.StartsWith('-') || name.StartsWith('+') ||
            name.Any(c => char.IsUpper(c) || "\\/*?\"<>| ,#:".Contains(c)))
        {
            throw new ElasticException(400, "invalid_index_name_exception",
                $"Invalid index name [{name}], must be lowercase and must not contain \\, /, *, ?, \", <, >, |, ' ', ',', #, :");
        }
    }

    public IndexData GetOrCreate(string name)
    {
        ValidateIndexName(name);
        if (!_indices.TryGetValue(name, out var index))
        {
            index = new IndexData { Name = name };
            _indices[name] = index;
        }
        return index;
    }

    public bool Create(string name)
    {
        ValidateIndexName(name);
        if (_indices.ContainsKey(name))
        {
            return false;
        }
        _indices[name] = new IndexData { Name = name };
        return true;
    }

    public bool Delete(string name) => _indices.Remove(name);

    /// <summary>
    /// Resolves a comma-separated index expression with * wildcards. A wildcard that matches nothing
    /// is skipped; a plain name that does not exist throws index_not_found_exception.
    /// </summary>
    public List<IndexData> Resolve(string? expression)
    {
        if (string.IsNullOrEmpty(expression) || expression is "_all" or "*")
        {
            return [.. _indices.Values];
        }
        var result = new List<IndexData>();
        // A "-name" part is taken here as a plain name and fails the lookup; Elasticsearch reads
        // it as an exclusion.
        foreach (var part in expression.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (part.Contains('*'))
            {
                var regex = new Regex("^" + string.Join(".*", part.Split('*').Select(Regex.Escape)) + "$");
                result.AddRange(_indices.Values.Where(i => regex.IsMatch(i.Name)));
            }
            else if (_indices.TryGetValue(part, out var index))
            {
                result.Add(index);
            }
            else
            {
                throw new ElasticException(404, "index_not_found_exception", $"no such index [{part}]");
            }
        }
        return result.Distinct().ToList();
    }

    /// <summary>
    /// Single-document requests name one index; an expression resolving to several indices is refused.
    /// </summary>
    public IndexData? ResolveSingle(string expression)
    {
        var indices = Resolve(expression);
        if (indices.Count > 1)
        {
            throw new ElasticException(400, "illegal_argument_exception",
                $"index [{expression}] resolves to [{indices.Count}] indices, but a single index is required");
        }
        if (indices.Count == 0)
        {
            throw new ElasticException(404, "index_not_found_exception", $"no such index [{expression}]");
        }
        return indices[0];
    }

    public (StoredDocument Document, bool Created) Put(string indexName, string id, JsonObject source, string? routing, bool createOnly)
    {
        var index = GetOrCreate(indexName);
        var exists = index.Documents.TryGetValue(id, out var doc);
        if (exists && createOnly)
        {
            throw new ElasticException(409, "version_conflict_engine_exception",
                $"[{id}]: version conflict, document already exists (current version [{doc!.Version}])");
        }
        if (doc == null)
        {
            doc = new StoredDocument { Index = index.Name, Id = id, Source = source, Order = ++_order };
            index.Documents[id] = doc;
        }
        doc.Source = source;
        doc.Routing = routing;
        doc.Version++;
        doc.SeqNo = index.NextSeqNo++;
        return (doc, !exists);
    }

    public StoredDocument? Remove(IndexData index, string id)
    {
        if (!index.Documents.Remove(id, out var doc))
        {
            return null;
        }
        doc.Version++;
        doc.SeqNo = index.NextSeqNo++;
        return doc;
    }
}
