using Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;
using Brateria.AskReply.Contracts.V1.SearchResult.Request;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchResult.UseCases.GetSearchResultsForSearchQuery;

/// <summary>
/// Represents a query to retrieve search results for a specific search query.
/// </summary>
/// <remarks>This query is used to fetch search results by specifying a search query request. It is typically
/// handled by a corresponding query handler that processes the request and returns the relevant search
/// results.</remarks>
/// <param name="SearchQuery">request</param>
public class GetSearchResultsForSearchQueryQuery : IQuery<IEnumerable<GetSearchResultResponseDto>>
{
    /// <summary>
    /// Left nullable so a missing body can reach the handler, which throws
    /// RequiredPropertyIsNullException instead of failing in binding.
    /// </summary>
    public GetSearchResultsForSearchQueryRequestDto? SearchQuery { get; set; }
}
