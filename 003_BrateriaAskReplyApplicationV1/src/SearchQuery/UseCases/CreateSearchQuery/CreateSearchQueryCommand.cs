/*
 * Carries the optional search-query request DTO to its handler, which throws when that DTO is
 * null.
 */
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.CreateSearchQuery;

public class CreateSearchQueryCommand : ICommand<CreateSearchQueryResponseDto>
{
    public CreateSearchQueryRequestDto? SearchQuery { get; init; }    
}
