/*
 * Gives callers plain DTO-in, DTO-out methods for search queries by hiding MediatR. Each method
 * wraps its request DTO in a query or command object, awaits the injected ISender, and unwraps the
 * returned result. Every method returns the value on success and null on failure, so no error
 * details reach the caller.
 */
using MediatR;
using Brateria.AskReply.Application.V1.SearchQuery.UseCases.CreateSearchQuery;
using Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueries;
using Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueriesForDossier;
using Brateria.AskReply.Application.V1.SearchQuery.UseCases.UpdateSearchQueryState;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;

namespace Brateria.AskReply.Presentation.Interfaces;

public class SearchQueryInterface
{
    /// <summary>
    /// This sender is the only state the class holds, so its methods can be called in any order.
    /// </summary>
    private readonly ISender _sender;

    public SearchQueryInterface(ISender sender)
    {
        _sender = sender;
    }

    public async Task<IEnumerable<GetSearchQueryResponseDto>?> GetSearchQueriesForDossier(
    GetSearchQueriesForDossierRequestDto request)
    {
        var query = new GetSearchQueriesForDossierQuery{ Dossier = request };
        var result = await _sender.Send(query);

        // A failed result becomes null; the null-forgiving operator only silences the compiler
        // warning, so callers must null-check instead of expecting an empty sequence.
        return result.IsSuccess ? result.Value : null!;
    }

    public async Task<IEnumerable<GetSearchQueryResponseDto>?> GetSearchQueries(
    GetSearchQueriesRequestDto request)
    {
        var query = new GetSearchQueriesQuery{ SearchQueries = request };
        var result = await _sender.Send(query);

        return result.IsSuccess ? result.Value : null!;
    }

    public async Task<CreateSearchQueryResponseDto?> CreateSearchQuery(CreateSearchQueryRequestDto request)
    {
        var command = new CreateSearchQueryCommand { SearchQuery = request };
        var result = await _sender.Send(command);

        return result.IsSuccess ? result.Value : null!;
    }

    public async Task<UpdateSearchQueryStateResponseDto?> UpdateSearchQuery(
        UpdateSearchQueryStateRequestDto request)
    {
        // The request DTO is passed through whole; any validation of the state change happens in
        // the handler the sender dispatches to.
        var command = new UpdateSearchQueryStateCommand { SearchQuery = request };
        var result = await _sender.Send(command);

        return result.IsSuccess ? result.Value : null!;
    }
}
