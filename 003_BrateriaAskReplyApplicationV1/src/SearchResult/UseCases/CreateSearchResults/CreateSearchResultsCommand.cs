using Brateria.AskReply.Contracts.V1.SearchResult.Reesponse;
using Brateria.AskReply.Contracts.V1.SearchResult.Request;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchResult.UseCases.CreateSearchResults;

/// <summary>
/// Represents a command to create search results with the specified search results request data.
/// </summary>
/// <param name="SearchResults"></param>
public class CreateSearchResultsCommand : ICommand<CreateSearchResultsResponseDto>
{
    /// <summary>
    /// Nullable on purpose; the handler rejects both a null body and an empty item list before any
    /// repository call.
    /// </summary>
    public CreateSearchResultsRequestDto? SearchResults { get; set; }
}
