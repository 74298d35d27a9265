/*
 * Serves a dossier's search queries by passing the request DTO to the injected
 * SearchQueryInterface and returning the list it yields, for callers holding any one of the three
 * tenant roles.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.AskReply.Presentation.Interfaces;

namespace Brateria.DossierManager.Api.Controllers.AskReply.SearchQuery
{
    [Route("api/askreply/v1/searchquery")]
    [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler")]
    [ApiController]
    public class SearchQueryQueryController(SearchQueryInterface searchQuery)
    {
        private readonly SearchQueryInterface _searchQuery = searchQuery;

        /// <summary>
        /// Under [ApiController] conventions, the complex request DTO is bound from the request
        /// body by default, even on this GET, and a null list is sent as 204.
        /// </summary>
        [HttpGet]
        public async ValueTask< IEnumerable<GetSearchQueryResponseDto>?> GetSearchQueriesForDossier(GetSearchQueriesForDossierRequestDto dto)
        {
            var response = await _searchQuery.GetSearchQueriesForDossier(dto);
            return response;
        }
    }
}
