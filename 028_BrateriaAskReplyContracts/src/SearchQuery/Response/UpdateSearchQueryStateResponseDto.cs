namespace Brateria.AskReply.Contracts.V1.SearchQuery.Response;

/// <summary>
/// An empty answer: the state was changed.
/// </summary>
public record UpdateSearchQueryStateResponseDto;
