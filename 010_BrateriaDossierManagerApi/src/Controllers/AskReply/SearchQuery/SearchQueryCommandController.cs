/*
 * Forwards a search-query creation request to the injected SearchQueryInterface and returns its
 * result unchanged, for callers holding any one of the three tenant roles on the class.
 */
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
    public class SearchQueryCommandController(SearchQueryInterface searchQuery)
    {
        private readonly SearchQueryInterface _searchQuery = searchQuery;

        /// <summary>
        /// With [ApiController], a null result from the service is written as an empty 204 response
        /// rather than a JSON body.
        /// </summary>
        [HttpPost]
        public async ValueTask<CreateSearchQueryResponseDto?> CreateSearchQuery(CreateSearchQueryRequestDto request)
        {
            var response = await _searchQuery.CreateSearchQuery(request);
            return response;
        }
    }
}
