/*
 * Carries the optional request with a search query id and a new state; the handler throws on null.
 */
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.UpdateSearchQueryState;

public class UpdateSearchQueryStateCommand : ICommand<UpdateSearchQueryStateResponseDto>
{
    public UpdateSearchQueryStateRequestDto? SearchQuery { get; init; }
}
