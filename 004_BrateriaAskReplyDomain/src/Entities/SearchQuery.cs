/*
 * Models one search request for a dossier and user: Create builds it in the New state with a fresh
 * Guid id and UTC creation time, and UpdateState, UpdateScrollId and AddActions then change it in
 * place. Action payloads sit in one list, exposed both whole and split by phase. Every public
 * method returns Success and none validates its input or the current state.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Brateria.AskReply.Domain.Enums;
using Brateria.Common.Crosscutting.Primitives;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Domain.Entities;

public sealed class SearchQuery : Entity
{
    public string Query { get; private set; }
    public int DossierId { get; private set; }
    public Guid UserId { get; private set; }
    public SearchQueryState State { get; private set; }
    public IReadOnlyCollection<SearchResult> SearchResults =>
        _searchResults;

    /// <summary>
    /// Backing list for SearchResults; no method in this class adds to it.
    /// </summary>
    private readonly List<SearchResult> _searchResults = new();

    public string? ScrollId { get; private set; }

    public DateTime CreatedOn { get; private set; }
    public DateTime? CompletedOn { get; private set; }

    /// <summary>
    /// The JSON data stored for this query.
    /// </summary>
    public string? JsonData { get; private set; }

    /// <summary>
    /// Actions to execute when the search query starts processing.
    /// </summary>
    [NotMapped]
    public IEnumerable<ActionPayload> OnStartActions =>
        _actionPayloads.Where(a => a.Phase == ActionPhase.OnStart);

    /// <summary>
    /// Actions to execute when each search result batch is completed.
    /// </summary>
    [NotMapped]
    public IEnumerable<ActionPayload> OnCompleteBatchActions =>
        _actionPayloads.Where(a => a.Phase == ActionPhase.OnCompleteBatch);

    /// <summary>
    /// Actions to execute when the search query completes processing.
    /// </summary>
    [NotMapped]
    public IEnumerable<ActionPayload> OnCompletionActions =>
        _actionPayloads.Where(a => a.Phase == ActionPhase.OnCompletion);

    /// <summary>
    /// The phase properties above filter this same list lazily, so each enumeration reflects
    /// actions added since; NotMapped keeps those filtered views out of mapping.
    /// </summary>
    public IReadOnlyCollection<ActionPayload> ActionPayloads =>
        _actionPayloads;

    private readonly List<ActionPayload> _actionPayloads = new();

    private SearchQuery() { }

    private SearchQuery(
        string query,
        int dossierId,
        Guid userId,
        SearchQueryState state,
        string? jsonData,
        string? scrollId = null
    )
        : base(Guid.NewGuid())
    {
        Query = query;
        DossierId = dossierId;
        UserId = userId;
        State = state;
        ScrollId = scrollId;
        // Creation time is UTC and set once here; the parameterless constructor leaves it at its
        // default.
        CreatedOn = DateTime.UtcNow;
        JsonData = jsonData;
    }

    public static Result<SearchQuery> Create(
        string query,
        int dossierId,
        Guid userId,
        string? jsonData,
        string? scrollId = null
    )
    {
        return Result<SearchQuery>.Success(
            new SearchQuery(
                query,
                dossierId,
                userId,
                SearchQueryState.New,
                jsonData,
                scrollId
            )
        );
    }

    /// <summary>
    /// Appends items in enumeration order with no duplicate or phase check; a null sequence throws
    /// before anything is added, and an empty one changes nothing.
    /// </summary>
    public Result AddActions(IEnumerable<ActionPayload> items)
    {
        foreach (var item in items)
        {
            _actionPayloads.Add(item);
        }

        return Result.Success();
    }

    public Result UpdateState(SearchQueryState state)
    {
        State = state;
        // CompletedOn is stamped on every move to Completed, so a repeated call overwrites it, and
        // a later move away from Completed keeps the old value.
        if (state == SearchQueryState.Completed)
        {
            CompletedOn = DateTime.UtcNow;
        }
        return Result.Success();
    }

    public Result UpdateScrollId(string scrollId)
    {
        ScrollId = scrollId;
        return Result.Success();
    }
}
