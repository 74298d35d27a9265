using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.ResultPattern;
using System.Collections.Generic;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.UpdateSearchQueryState;

/// <summary>
/// Handles the process of updating the state of a search query based on the provided command parameters.
/// </summary>
/// <remarks>This handler coordinates updates to a search query's state by leveraging repositories and state
/// creators. It is typically used during command processing for search query state transitions. Thread safety depends
/// on the thread safety of the injected dependencies.</remarks>
public class UpdateSearchQueryStateCommandHandler : ICommandHandler<UpdateSearchQueryStateCommand, UpdateSearchQueryStateResponseDto>
{
    private readonly ISearchQueryRepository _searchQueryRepository;
    private readonly ICreator<Contracts.V1.SearchQuery.Enums.SearchQueryState, Domain.Enums.SearchQueryState> _stateCreator;

    public UpdateSearchQueryStateCommandHandler(ISearchQueryRepository searchQueryRepository, ICreator<Contracts.V1.SearchQuery.Enums.SearchQueryState, Domain.Enums.SearchQueryState> stateCreator)
    {
        _searchQueryRepository = searchQueryRepository;
        _stateCreator = stateCreator;
    }

    /// <summary>
    /// Loads the query, maps the contract state to the domain state, applies it and saves; throws
    /// if the body is null or the id is unknown.
    /// </summary>
    public async Task<Result<UpdateSearchQueryStateResponseDto>> Handle(UpdateSearchQueryStateCommand request, CancellationToken cancellationToken)
    {
        if (request.SearchQuery is null)
        {
            throw new Common.Crosscutting.Exceptions.RequiredPropertyIsNullException(nameof(request.SearchQuery));
        }

        var searchQueryFromDb = await _searchQueryRepository.GetById(request.SearchQuery.SearchQueryId);
        if (searchQueryFromDb is null)
        {
            // The message carries the variable name, not the id that was looked up.
            throw new KeyNotFoundException(nameof(searchQueryFromDb));
        }

        // Mapping happens after the lookup, so an unknown id fails before the state value is
        // checked.
        var newState = await _stateCreator.CreateAsync(request.SearchQuery.State);

        // The entity decides whether the change is allowed; its outcome is not inspected here
        // before saving.
        searchQueryFromDb.UpdateState(newState);

        await _searchQueryRepository.UpdateEntity(searchQueryFromDb);

        return Result<UpdateSearchQueryStateResponseDto>.Success(new UpdateSearchQueryStateResponseDto());
    }
}
