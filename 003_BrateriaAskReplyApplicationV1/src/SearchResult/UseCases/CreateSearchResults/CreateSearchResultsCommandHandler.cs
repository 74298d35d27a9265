using Microsoft.Extensions.Logging;
using Brateria.AskReply.Contracts.V1.SearchResult.Dto;
using Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Application.V1.SearchResult.UseCases.CreateSearchResults;

/// <summary>
/// Handles the <see cref="CreateSearchResultsCommand"/> by creating search result entities from the provided DTOs and
/// storing them in the repository.
/// </summary>
/// <remarks>This class coordinates the creation of search result entities, validates their content,
/// and persists them in bulk. Items that fail validation are skipped.
/// Thread safety is guaranteed as long as the underlying repository is thread-safe.</remarks>
public class CreateSearchResultsCommandHandler : ICommandHandler<CreateSearchResultsCommand, CreateSearchResultsResponseDto>
{
    private readonly ISearchQueryRepository _searchQueryRepository;
    private readonly ISearchResultRepository _searchResultRepository;

    public CreateSearchResultsCommandHandler(ISearchQueryRepository searchQueryRepository, 
        ISearchResultRepository searchResultRepository)
    {
        _searchQueryRepository = searchQueryRepository;
        _searchResultRepository = searchResultRepository;
    }

    /// <summary>
    /// Adds one result per valid item under an existing search query; items whose Create fails are
    /// dropped without being reported back.
    /// </summary>
    public async Task<Result<CreateSearchResultsResponseDto>> Handle(CreateSearchResultsCommand request, CancellationToken cancellationToken)
    {
        // An empty list is treated like a missing one, so at least one item is required to reach
        // the repository.
        if (request.SearchResults?.SearchResultItems is null || !request.SearchResults.SearchResultItems.Any())
        {
            throw new RequiredPropertyIsNullException(nameof(request.SearchResults.SearchResultItems));
        }

        // Only checks that the search query exists; the loaded entity is not used further.
        var searchQuery = await _searchQueryRepository.GetById(request.SearchResults.SearchQueryId);
        if(searchQuery == null!)
        {
           throw new InvalidOperationException($"SearchQuery with ID {request.SearchResults.SearchQueryId} not found");
        }

        var searchResultsToAdd = new List<Domain.Entities.SearchResult>();
        foreach (var searchResultDto in request.SearchResults.SearchResultItems)
        {
            // The search query and dossier ids come from the request, not from each item, so every
            // result in one call shares them.
            Result<Domain.Entities.SearchResult> result = Domain.Entities.SearchResult.Create(
               dossierDocumentId: searchResultDto.DossierDocumentId,
               elasticDocumentId: searchResultDto.ElasticDocumentId,
               searchQueryId: request.SearchResults.SearchQueryId,
               request.SearchResults.DossierId
           );
           
            if (result.IsSuccess)
            {
                searchResultsToAdd.Add(result.Value);
            }
        }

        // Called even when every item failed validation, in which case an empty list is passed.
        await _searchResultRepository.AddRange(searchResultsToAdd);

        return Result<CreateSearchResultsResponseDto>.Success(new CreateSearchResultsResponseDto());
    }
}
