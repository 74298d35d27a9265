using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Classes;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueries;

/// <summary>
/// Handles the execution of a GetSearchQueriesQuery by retrieving paginated search query data from the repository.
/// </summary>
/// <remarks>The handler uses a state creator to map domain-level search query states to response states and
/// returns a list of search queries based on the provided request parameters. Thread safety depends on the
/// thread safety of the injected dependencies.</remarks>
public class GetSearchQueriesQueryHandler : IQueryHandler<GetSearchQueriesQuery, IEnumerable<GetSearchQueryResponseDto>>
{
    private readonly ISearchQueryRepository _searchQueryRepository;
    private readonly Common.Crosscutting.Interfaces.ICreator<Domain.Enums.SearchQueryState, Contracts.V1.SearchQuery.Enums.SearchQueryState> _stateCreator;

    public GetSearchQueriesQueryHandler(ISearchQueryRepository searchQueryRepository,
                                        Common.Crosscutting.Interfaces.ICreator<Domain.Enums.SearchQueryState, Contracts.V1.SearchQuery.Enums.SearchQueryState> stateCreator)
    {
        _searchQueryRepository = searchQueryRepository;
        _stateCreator = stateCreator;
    }

    /// <summary>
    /// Returns one page of search queries with their domain state mapped to the contract enum, one
    /// mapping call per row.
    /// </summary>
    public async Task<Result<IEnumerable<GetSearchQueryResponseDto>>> Handle(GetSearchQueriesQuery query, CancellationToken cancellationToken)
    {
        if (query.SearchQueries is null)
        {
            throw new RequiredPropertyIsNullException(nameof(query.SearchQueries));
        }

        // Only the page size is passed, so every call asks for the same page; the variable holds
        // search queries despite its name.
        var dossierDocuments = await _searchQueryRepository.GetPaged(pageSize: query.SearchQueries.PageSize);
       
        var result = new List<GetSearchQueryResponseDto>();
        foreach(var item in dossierDocuments)
        {
            // Mapping is awaited row by row, so a page of 50 rows makes 50 sequential CreateAsync
            // calls.
            var state = await _stateCreator.CreateAsync(item.State);
           result.Add(new GetSearchQueryResponseDto()
           {
               Id = item.Id,
               DossierId = item.DossierId,
               CreatedOn = item.CreatedOn,
               CompletedOn = item.CompletedOn,
               Query = item.Query,
               State = state,
           });
        }

        return Result<IEnumerable<GetSearchQueryResponseDto>>.Success(result);
    } 
}
