namespace Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;

/// <summary>
/// An empty answer: the results were stored.
/// </summary>
public record CreateSearchResultsResponseDto;
