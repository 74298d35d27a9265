// Stand-in for a Seq log server: the ingestion and event-query endpoints this project uses, over events kept in memory;
// not the vendor's code.
// Serilog.Sinks.Seq posts CLEF (newline-delimited JSON) to api/events/raw; the code reads them back through
// GET api/events?filter=... (raw HTTP in SeqService, and the Seq.Api stand-in in stubs/Seq.Api).
// Start: dotnet run --project stubs/SeqServer -- --urls http://127.0.0.1:5341 [--ApiKey KEY]
using System.Text.Json;
using System.Text.Json.Nodes;
using SeqServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(builder.Configuration["ASPNETCORE_URLS"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5341");
}

builder.Services.AddSingleton<EventStore>();
var app = builder.Build();

// Seq's JSON members are PascalCase.
var pascalCase = new JsonSerializerOptions();

// When an API key is set, every request must carry it (X-Seq-ApiKey header or apiKey query parameter).
var apiKey = app.Configuration["ApiKey"];
app.Use(async (context, next) =>
{
    if (!string.IsNullOrEmpty(apiKey))
    {
        var given = context.Request.Headers["X-Seq-ApiKey"].FirstOrDefault() ?? context.Request.Query["apiKey"].FirstOrDefault();
        if (given != apiKey)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new { Error = "An API key is required." }, pascalCase);
            return;
        }
    }
    await next();
});

app.MapGet("/api", () => Results.Json(new { Product = "Seq stand-in", Version = "1.0" }, pascalCase));

async Task<IResult> Ingest(HttpRequest request, EventStore store)
{
    using var reader = new StreamReader(request.Body);
    var body = await reader.ReadToEndAsync();
    var mediaType = request.ContentType?.Split(';')[0].Trim() ?? "";
    try
    {
        if (mediaType == "application/json" && body.TrimStart().StartsWith('{') && IsRawEventsDocument(body))
        {
            store.IngestRawJson(body);
        }
        else
        {
            store.IngestClef(body);
        }
        return Results.Json(new { MinimumLevelAccepted = (string?)null }, pascalCase, statusCode: StatusCodes.Status201Created);
    }
    catch (Exception ex) when (ex is JsonException or FormatException or InvalidOperationException)
    {
        return Results.Json(new { Error = ex.Message }, pascalCase, statusCode: StatusCodes.Status400BadRequest);
    }
}

static bool IsRawEventsDocument(string body)
{
    try
    {
        return JsonNode.Parse(body) is JsonObject o && o["Events"] is JsonArray;
    }
    catch (JsonException)
    {
        return false;
    }
}

app.MapPost("/api/events/raw", Ingest);
app.MapPost("/ingest/clef", Ingest);

app.MapGet("/api/events", (HttpRequest request, EventStore store) =>
{
    var q = request.Query;
    FilterExpression? filter;
    try
    {
        filter = string.IsNullOrWhiteSpace(q["filter"]) ? null : FilterParser.Parse(q["filter"]!);
    }
    catch (FormatException ex)
    {
        return Results.Json(new { Error = "The filter expression could not be parsed: " + ex.Message }, pascalCase, statusCode: StatusCodes.Status400BadRequest);
    }

    var count = int.TryParse(q["count"], out var c) && c > 0 ? c : 30;
    DateTimeOffset? from = DateTimeOffset.TryParse(q["fromDateUtc"], null, System.Globalization.DateTimeStyles.AssumeUniversal, out var f) ? f : null;
    DateTimeOffset? to = DateTimeOffset.TryParse(q["toDateUtc"], null, System.Globalization.DateTimeStyles.AssumeUniversal, out var t) ? t : null;
    var render = bool.TryParse(q["render"], out var r) && r;

    var events = store.Query(filter, from, to, q["afterId"].FirstOrDefault(), q["startAtId"].FirstOrDefault(), count);
    return Results.Json(events.Select(e => e.ToJson(render)).ToList(), pascalCase);
});

app.MapGet("/api/events/{id}", (string id, bool? render, EventStore store) =>
{
    var evt = store.Find(id);
    return evt == null ? Results.NotFound() : Results.Json(evt.ToJson(render ?? false), pascalCase);
});

app.Run();
