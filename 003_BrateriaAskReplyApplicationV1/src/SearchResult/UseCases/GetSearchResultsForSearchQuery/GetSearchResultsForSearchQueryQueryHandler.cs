/*
 * Loads the search results stored for one search query id and projects each one to a response DTO
 * carrying only Id, DossierDocumentId and ElasticDocumentId. A null request throws rather than
 * returning a failure.
 */
using Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Application.V1.SearchResult.UseCases.GetSearchResultsForSearchQuery;

/// <summary>
/// Handles the execution of the <see cref="GetSearchResultsForSearchQueryQuery"/> request.
/// Retrieves search results from the repository based on the specified search query.
/// </summary>
public class GetSearchResultsForSearchQueryQueryHandler : IQueryHandler<GetSearchResultsForSearchQueryQuery, IEnumerable<GetSearchResultResponseDto>>
{
    private readonly ISearchResultRepository _searchResultRepository;

    public GetSearchResultsForSearchQueryQueryHandler(ISearchResultRepository searchResultRepository)
    {
        _searchResultRepository = searchResultRepository;
    }

    public async Task<Result<IEnumerable<GetSearchResultResponseDto>>> Handle(GetSearchResultsForSearchQueryQuery request, CancellationToken cancellationToken)
    {
        if (request.SearchQuery is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.SearchQuery));
        }

        // The id is not checked against existing search queries; the result is whatever the
        // repository returns for it.
        var searchResultsFromDb = await _searchResultRepository.GetBySearchQuery(request.SearchQuery.SearchQueryId);

        // Select is deferred, so this projection runs when the caller enumerates the returned
        // sequence, not inside Handle, and runs again on each enumeration.
        var results = searchResultsFromDb.Select(x => new GetSearchResultResponseDto
        {
            Id = x.Id,
            DossierDocumentId = x.DossierDocumentId,
            ElasticDocumentId = x.ElasticDocumentId,
        });

        return Result<IEnumerable<GetSearchResultResponseDto>>.Success(results);
    }
}
