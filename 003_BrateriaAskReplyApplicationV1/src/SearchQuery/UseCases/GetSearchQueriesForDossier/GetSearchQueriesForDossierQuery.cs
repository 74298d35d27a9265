/*
 * Carries the optional request whose DossierId the handler uses to load search queries; a null
 * request throws.
 */
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.CQRS;

namespace Brateria.AskReply.Application.V1.SearchQuery.UseCases.GetSearchQueriesForDossier;

public class GetSearchQueriesForDossierQuery : IQuery<IEnumerable<GetSearchQueryResponseDto>>
{
    public GetSearchQueriesForDossierRequestDto? Dossier { get; set; }
}
