using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueriesForDossier;

/// <summary>
/// Handles the process of retrieving search queries for a specific dossier.
/// </summary>
/// <remarks>This handler is responsible for executing queries that fetch dossier search query information and
/// returning the results in a response DTO. Implements IQueryHandler to support CQRS patterns and is intended for use
/// within a request pipeline such as ASP.NET Core.</remarks>
public class GetSearchQueriesForDossierQueryHandler : IQueryHandler<GetSearchQueriesForDossierQuery, IEnumerable<GetSearchQueryResponseDto>>
{
    private readonly ISearchQueryRepository _searchQueryRepository;
    private readonly Common.Crosscutting.Interfaces.ICreator<Domain.Enums.SearchQueryState, Contracts.V1.SearchQuery.Enums.SearchQueryState> _stateCreator;

    public GetSearchQueriesForDossierQueryHandler(ISearchQueryRepository searchQueryRepository,
                                                  Common.Crosscutting.Interfaces.ICreator<Domain.Enums.SearchQueryState, Contracts.V1.SearchQuery.Enums.SearchQueryState> stateCreator)
    {
        _searchQueryRepository = searchQueryRepository;
        _stateCreator = stateCreator;
    }

    /// <summary>
    /// Lists every search query of one dossier with states mapped to the contract enum; a dossier
    /// with none gives an empty list.
    /// </summary>
    public async Task<Result<IEnumerable<GetSearchQueryResponseDto>>> Handle(GetSearchQueriesForDossierQuery request, CancellationToken cancellationToken)
    {
        if(request.Dossier is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        // No paging here: all queries for the dossier are loaded at once.
        var queryForDossier = await _searchQueryRepository.GetByDossierId(request.Dossier.DossierId);
        var result = new List<GetSearchQueryResponseDto>();
        foreach(var item in queryForDossier)
        {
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
