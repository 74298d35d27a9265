/*
 * Gives callers plain DTO-in, DTO-out methods for search results by hiding MediatR. Each method
 * wraps its request DTO in a MediatR message, awaits the injected ISender, and returns the value
 * on success or null on failure. Failure details are discarded.
 */
using MediatR;
using Brateria.AskReply.Application.V1.SearchResult.UseCases.CreateSearchResults;
using Brateria.AskReply.Application.V1.SearchResult.UseCases.GetSearchResultsForSearchQuery;
using Brateria.AskReply.Contracts.V1.SearchResult.Request;
using Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;

namespace Brateria.AskReply.Presentation.Interfaces;

public class SearchResultInterface
{
    private readonly ISender _sender;

    public SearchResultInterface(ISender sender)
    {
        _sender = sender;
    }

    public async Task<CreateSearchResultsResponseDto?> CreateSearchResults(CreateSearchResultsRequestDto request)
    {
        var command = new CreateSearchResultsCommand
        {
            SearchResults = request 
        };

        var result = await _sender.Send(command);

        return result.IsSuccess ? result.Value : null!;
    }

    public async Task<IEnumerable<GetSearchResultResponseDto>?> GetSearchResultsForSearchQuery(GetSearchResultsForSearchQueryRequestDto request)
    {
        // Although the local is named command, this is a read-side query object, sent through the
        // same Send path.
        var command = new GetSearchResultsForSearchQueryQuery
        {
            SearchQuery = request
        };

        var result = await _sender.Send(command);

        // Here null, not an empty sequence, signals that the lookup failed.
        return result.IsSuccess ? result.Value : null!;
    }


}
