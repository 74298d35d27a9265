// Stand-in for an Elasticsearch server: the REST endpoints this project's Elastic.Clients.Elasticsearch client
// uses (put/get/delete a document, search, scroll, bulk, create/delete an index), over documents kept in memory;
// not the vendor's code.
// Start: dotnet run --project stubs/ElasticServer -- --urls http://127.0.0.1:9200 [--Username U --Password P]
// With Username/Password set, requests must carry them as basic authentication.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ElasticServer;

// Answers the Elasticsearch REST calls named above from an in-memory DocumentStore and
// SearchService. A middleware adds the product header, checks basic authentication when it is
// configured, and turns ElasticException or JsonException into Elasticsearch-shaped error bodies.
// Handlers that touch the store take store.Gate first.
var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(builder.Configuration["ASPNETCORE_URLS"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:9200");
}
// The client sends gzip-compressed request bodies.
builder.Services.AddRequestDecompression();
builder.Services.AddSingleton<DocumentStore>();
builder.Services.AddSingleton<SearchService>();
var app = builder.Build();

const string ContentType = "application/vnd.elasticsearch+json;compatible-with=9";
var username = app.Configuration["Username"];
var password = app.Configuration["Password"];

IResult Json(JsonNode body, int status = 200) =>
    Results.Text(body.ToJsonString(), ContentType, Encoding.UTF8, status);

IResult Error(ElasticException ex) => Json(new JsonObject
{
    ["error"] = new JsonObject
    {
        ["root_cause"] = new JsonArray(new JsonObject { ["type"] = ex.Type, ["reason"] = ex.Message }),
        ["type"] = ex.Type,
        ["reason"] = ex.Message,
    },
    ["status"] = ex.Status,
}, ex.Status);

app.UseRequestDecompression();
app.Use(async (context, next) =>
{
    // The client refuses answers without this header.
    context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
    if (!string.IsNullOrEmpty(username))
    {
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        if (context.Request.Headers.Authorization.FirstOrDefault() != expected)
        {
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"security\", charset=\"UTF-8\"";
            await Error(new ElasticException(401, "security_exception", "unable to authenticate user for REST request")).ExecuteAsync(context);
            return;
        }
    }
    try
    {
        await next();
    }
    catch (ElasticException ex)
    {
        await Error(ex).ExecuteAsync(context);
    }
    catch (JsonException ex)
    {
        await Error(new ElasticException(400, "parsing_exception", ex.Message)).ExecuteAsync(context);
    }
});

static async Task<JsonNode?> ReadBody(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    var text = await reader.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
}

JsonObject WriteResult(StoredDocument doc, string result) => new()
{
    ["_index"] = doc.Index,
    ["_id"] = doc.Id,
    ["_version"] = doc.Version,
    ["result"] = result,
    ["_shards"] = new JsonObject { ["total"] = 2, ["successful"] = 1, ["failed"] = 0 },
    ["_seq_no"] = doc.SeqNo,
    ["_primary_term"] = 1,
};

var store = app.Services.GetRequiredService<DocumentStore>();
var search = app.Services.GetRequiredService<SearchService>();

// The root endpoint reports fixed names and version numbers, where Elasticsearch reports those of
// the running node and cluster.
var info = () => Json(new JsonObject
{
    ["name"] = "stand-in",
    ["cluster_name"] = "stand-in",
    ["cluster_uuid"] = "00000000000000000000aa",
    ["version"] = new JsonObject
    {
        ["number"] = "9.1.0",
        ["build_flavor"] = "default",
        ["build_type"] = "stand-in",
        ["lucene_version"] = "10.2.2",
        ["minimum_wire_compatibility_version"] = "8.19.0",
        ["minimum_index_compatibility_version"] = "8.0.0",
    },
    ["tagline"] = "You Know, for Search",
});
app.MapGet("/", info);
app.MapMethods("/", ["HEAD"], () => Results.Ok());

// ---- documents ----

async Task<IResult> PutDocument(string index, string? id, HttpRequest request, bool createOnly)
{
    if (await ReadBody(request) is not JsonObject source)
    {
        throw new ElasticException(400, "parse_exception", "request body is required and must be an object");
    }
    var opType = request.Query["op_type"].FirstOrDefault();
    lock (store.Gate)
    {
        var (doc, created) = store.Put(index, id ?? Guid.NewGuid().ToString("N"), source, request.Query["routing"].FirstOrDefault(),
            createOnly || opType == "create");
        return Json(WriteResult(doc, created ? "created" : "updated"), created ? 201 : 200);
    }
}

app.MapMethods("/{index}/_doc/{id}", ["PUT", "POST"], (string index, string id, HttpRequest request) => PutDocument(index, id, request, false));
app.MapPost("/{index}/_doc", (string index, HttpRequest request) => PutDocument(index, null, request, false));
app.MapMethods("/{index}/_create/{id}", ["PUT", "POST"], (string index, string id, HttpRequest request) => PutDocument(index, id, request, true));

app.MapMethods("/{index}/_doc/{id}", ["GET", "HEAD"], (string index, string id, HttpRequest request) =>
{
    lock (store.Gate)
    {
        var data = store.ResolveSingle(index)!;
        if (!data.Documents.TryGetValue(id, out var doc))
        {
            return Json(new JsonObject { ["_index"] = data.Name, ["_id"] = id, ["found"] = false }, 404);
        }
        var result = new JsonObject
        {
            ["_index"] = doc.Index,
            ["_id"] = doc.Id,
            ["_version"] = doc.Version,
            ["_seq_no"] = doc.SeqNo,
            ["_primary_term"] = 1,
            ["found"] = true,
        };
        if (doc.Routing != null)
        {
            result["_routing"] = doc.Routing;
        }
        result["_source"] = doc.Source.DeepClone();
        return Json(result);
    }
});

app.MapGet("/{index}/_source/{id}", (string index, string id) =>
{
    lock (store.Gate)
    {
        var data = store.ResolveSingle(index)!;
        return data.Documents.TryGetValue(id, out var doc)
            ? Json(doc.Source.DeepClone())
            : Error(new ElasticException(404, "resource_not_found_exception", $"Document not found [{index}]/[{id}]"));
    }
});

app.MapDelete("/{index}/_doc/{id}", (string index, string id) =>
{
    lock (store.Gate)
    {
        var data = store.ResolveSingle(index)!;
        var doc = store.Remove(data, id);
        return doc == null
            ? Json(new JsonObject
            {
                ["_index"] = data.Name,
                ["_id"] = id,
                ["_version"] = 1,
                ["result"] = "not_found",
                ["_shards"] = new JsonObject { ["total"] = 2, ["successful"] = 1, ["failed"] = 0 },
                ["_seq_no"] = data.NextSeqNo,
                ["_primary_term"] = 1,
            }, 404)
            : Json(WriteResult(doc, "deleted"));
    }
});

// ---- bulk (index, create, delete) ----

async Task<IResult> Bulk(string? defaultIndex, HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    var lines = (await reader.ReadToEndAsync()).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
    var items = new JsonArray();
    var errors = false;
    for (var i = 0; i < lines.Count; i++)
    {
        if (JsonNode.Parse(lines[i]) is not JsonObject action || action.Count != 1)
        {
            throw new ElasticException(400, "illegal_argument_exception", "Malformed action/metadata line [" + (i + 1) + "]");
        }
        var (op, meta) = action.First();
        var index = meta?["_index"]?.ToString() ?? defaultIndex ?? throw new ElasticException(400, "action_request_validation_exception", "index is missing");
        var id = meta?["_id"]?.ToString();
        var routing = meta?["routing"]?.ToString() ?? request.Query["routing"].FirstOrDefault();
        JsonObject item;
        try
        {
            lock (store.Gate)
            {
                // Only index, create and delete are handled. An update action, which Elasticsearch
                // accepts, throws a 400 here, and the catch filter below lets it through, so the
                // whole bulk request fails instead of one item.
                switch (op)
                {
                    case "index":
                    case "create":
                        var source = JsonNode.Parse(lines[++i]) as JsonObject ?? throw new ElasticException(400, "parse_exception", "source must be an object");
                        var (doc, created) = store.Put(index, id ?? Guid.NewGuid().ToString("N"), source, routing, op == "create");
                        item = WriteResult(doc, created ? "created" : "updated");
                        item["status"] = created ? 201 : 200;
                        break;
                    case "delete":
                        var target = store.Indices.FirstOrDefault(x => x.Name == index);
                        var removed = target == null ? null : store.Remove(target, id ?? "");
                        item = removed == null
                            ? new JsonObject { ["_index"] = index, ["_id"] = id, ["result"] = "not_found", ["status"] = 404 }
                            : WriteResult(removed, "deleted");
                        if (removed != null) item["status"] = 200;
                        break;
                    default:
                        throw new ElasticException(400, "illegal_argument_exception", $"Malformed action/metadata line [{i + 1}], unsupported action [{op}]");
                }
            }
        }
        catch (ElasticException ex) when (ex.Status != 400 || op is "index" or "create")
        {
            errors = true;
            item = new JsonObject
            {
                ["_index"] = index,
                ["_id"] = id,
                ["status"] = ex.Status,
                ["error"] = new JsonObject { ["type"] = ex.Type, ["reason"] = ex.Message },
            };
        }
        items.Add(new JsonObject { [op] = item });
    }
    // took is always 1 here, where Elasticsearch reports the milliseconds spent.
    return Json(new JsonObject { ["took"] = 1, ["errors"] = errors, ["items"] = items });
}

app.MapMethods("/_bulk", ["POST", "PUT"], (HttpRequest request) => Bulk(null, request));
app.MapMethods("/{index}/_bulk", ["POST", "PUT"], (string index, HttpRequest request) => Bulk(index, request));

// ---- indices ----

app.MapPut("/{index}", (string index) =>
{
    // The request body is never read, so settings and mappings sent when the index is created are
    // ignored, where Elasticsearch applies them.
    lock (store.Gate)
    {
        if (!store.Create(index))
        {
            throw new ElasticException(400, "resource_already_exists_exception", $"index [{index}] already exists");
        }
    }
    return Json(new JsonObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = index });
});
app.MapMethods("/{index}", ["HEAD"], (string index) =>
{
    lock (store.Gate)
    {
        return store.Resolve(index).Count > 0 ? Results.Ok() : Results.NotFound();
    }
});
app.MapDelete("/{index}", (string index) =>
{
    lock (store.Gate)
    {
        foreach (var data in store.Resolve(index).ToList())
        {
            store.Delete(data.Name);
        }
    }
    return Json(new JsonObject { ["acknowledged"] = true });
});
// Writes are visible at once, so a refresh has nothing to do.
app.MapMethods("/_refresh", ["POST", "GET"], () => Json(new JsonObject { ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 } }));
app.MapMethods("/{index}/_refresh", ["POST", "GET"], (string index) =>
{
    lock (store.Gate)
    {
        store.Resolve(index);
    }
    return Json(new JsonObject { ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 } });
});

// ---- search and scroll ----

async Task<IResult> Search(string? index, HttpRequest request)
{
    var body = await ReadBody(request) as JsonObject ?? [];
    return Json(search.Search(index, body, request.Query));
}

app.MapMethods("/_search", ["GET", "POST"], (HttpRequest request) => Search(null, request));
app.MapMethods("/{index}/_search", ["GET", "POST"], (string index, HttpRequest request) => Search(index, request));

async Task<IResult> Scroll(string? pathId, HttpRequest request)
{
    var body = await ReadBody(request) as JsonObject;
    var id = pathId ?? body?["scroll_id"]?.ToString() ?? request.Query["scroll_id"].FirstOrDefault();
    var keepAlive = body?["scroll"]?.ToString() ?? request.Query["scroll"].FirstOrDefault();
    return Json(search.Scroll(id, keepAlive));
}

app.MapMethods("/_search/scroll", ["GET", "POST"], (HttpRequest request) => Scroll(null, request));
app.MapMethods("/_search/scroll/{scrollId}", ["GET", "POST"], (string scrollId, HttpRequest request) => Scroll(scrollId, request));

async Task<IResult> ClearScroll(string? pathIds, HttpRequest request)
{
    var body = await ReadBody(request) as JsonObject;
    var ids = pathIds?.Split(',').ToList() ?? (body?["scroll_id"] switch
    {
        JsonArray a => a.Select(n => n!.ToString()).ToList(),
        JsonNode n => [n.ToString()],
        null => [],
    });
    var freed = search.ClearScroll(ids);
    return Json(new JsonObject { ["succeeded"] = true, ["num_freed"] = freed }, freed > 0 || ids.Count == 0 ? 200 : 404);
}

app.MapDelete("/_search/scroll", (HttpRequest request) => ClearScroll(null, request));
app.MapDelete("/_search/scroll/{scrollId}", (string scrollId, HttpRequest request) => ClearScroll(scrollId, request));

// Anything else is not served by this stand-in.
app.MapFallback((HttpRequest request) =>
{
    app.Logger.LogWarning("Unsupported request {Method} {Path}{Query}", request.Method, request.Path, request.QueryString);
    return Error(new ElasticException(400, "illegal_argument_exception",
        $"request [{request.Path}] contains unrecognized parameters or is not supported by this stand-in"));
});

app.Run();
