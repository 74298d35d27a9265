namespace Brateria.AskReply.Contracts.V1.SearchQuery.Response;

/// <summary>
/// An empty answer: the search query was stored.
/// </summary>
public record CreateSearchQueryResponseDto;
