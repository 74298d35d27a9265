/*
 * Wraps the optional paging request whose PageSize the handler passes to the repository; a null
 * request throws.
 */
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueries;

public class GetSearchQueriesQuery : IQuery<IEnumerable<GetSearchQueryResponseDto>>
{
    public GetSearchQueriesRequestDto? SearchQueries { get; init; }
}
