/*
 * Runs a stored search query against Elasticsearch one scroll page at a time, saving a
 * SearchResult for each hit. It also runs the query's configured actions at the start, after each
 * page and at the end. Handlers come from IActionFactory, and their JSON outputs are merged into
 * one running document that passes from stage to stage. The query moves to InProgress and then to
 * Completed or Failed, and it is written back through the repository however processing ends.
 */
using Microsoft.Extensions.Logging;
using Brateria.AskReply.Application.Abstractions;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Application.V1.Actions;
using Brateria.AskReply.Application.V1.SearchQuery.Models.Results;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Domain.Entities;
using Brateria.AskReply.Domain.Enums;
using Brateria.Core.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Brateria.AskReply.Application.V1.SearchQuery.Services
{
	using SearchResult = Brateria.AskReply.Domain.Entities.SearchResult;

	public class SearchQueryService : ISearchQueryService
	{
		private readonly IActionFactory _actionFactory;
		private readonly ISearchQueryRepository _searchQueryRepository;
		private readonly ISearchResultRepository _searchResultRepository;
		private readonly IElasticService _elasticService;
		private readonly ElasticSearchSettings _elasticSettings;
		private readonly ILogger<SearchQueryService> _logger;
		public SearchQueryService(
			ISearchQueryRepository searchQueryRepository,
			ISearchResultRepository searchResultRepository,
			IElasticService elasticService,
			IActionFactory searchQueryFinalizerFactory,
			ElasticSearchSettings elasticSettings,
			ILogger<SearchQueryService> logger)
		{
			_searchQueryRepository = searchQueryRepository;
			_searchResultRepository = searchResultRepository;
			_actionFactory = searchQueryFinalizerFactory;
			_elasticService = elasticService;
			_elasticSettings = elasticSettings;
			_logger = logger;
		}

		public async Task<IEnumerable<Domain.Entities.SearchQuery>> GetNextQueries(int amount)
		{

			return await _searchQueryRepository.GetPaged(amount);
		}

		public async Task ProcessSearchQueryInBatches(Domain.Entities.SearchQuery searchQuery)
		{
			// With Elastic disabled, the query is marked Failed and saved at once, and no search
			// is attempted.
			if (!_elasticSettings.EnableElastic)
			{
				searchQuery.UpdateState(SearchQueryState.Failed);
				await _searchQueryRepository.UpdateEntity(searchQuery);
				return;
			}

			searchQuery.UpdateState(SearchQueryState.InProgress);
			string dossierIdString = searchQuery.DossierId.ToString(CultureInfo.InvariantCulture);

			try
			{
				if (_logger.IsEnabled(LogLevel.Information))
				{
					_logger.LogInformation("Starting SearchQuery for {DosssierIdString}, with query {Query}",
					dossierIdString,
					searchQuery.Query
				);
				}

				// The first request uses a fixed one-minute scroll keep-alive; later pages use
				// ScrollDuration from settings.
				ScrollSearchInitiateResult<SearchQueryElasticResult> result = await _elasticService.InitiateScrollSearchAsync<SearchQueryElasticResult>(
							dossierIdString,
				searchQuery.Query,
				"1m"
				);


				searchQuery.UpdateScrollId(result.ScrollId);

				// Only a non-empty first page runs actions; an empty first page is marked
				// Completed straight away.
				if (result.Documents.Count == 0)
				{
					searchQuery.UpdateState(SearchQueryState.Completed);
				}
				else
				{

					// The running JSON starts from the query's stored data. Each PerformActions
					// call returns the merged result, which becomes the input to the next stage.
					string json = searchQuery.JsonData;
					json = await PerformActions(
						[.. searchQuery.OnStartActions],
	   json,
						searchQuery.DossierId,
						searchQuery.Id,
						 searchQuery.UserId
					);

					IScrollSearchResult<SearchQueryElasticResult> page = result;
					var keepGoing = true;

					while (keepGoing)
					{
						// Ends the loop when the last response carried no scroll id, since there
						// is no cursor to continue from.
						if (searchQuery.ScrollId == null)
						{
							break;
						}

						List<SearchResult> searchResults = [];

						foreach (SearchQueryElasticResult searchQueryElasticResult in page.Documents)
						{
							try
							{
								var searchResultResponse = SearchResult.Create(
									searchQueryElasticResult.DocumentId,
									searchQueryElasticResult.Id,
							   searchQuery.Id,
							   searchQuery.DossierId
								);

								// A hit whose SearchResult.Create reports failure is dropped
								// without logging. An exception, though, is rethrown and fails the
								// whole query.
								if (searchResultResponse.IsSuccess)
								{
									searchResults.Add(searchResultResponse.Value);
								}
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Something went wrong while creating searchResult.");
								throw;
							}
						}

						await _searchResultRepository.AddRange(searchResults);

						// Batch actions receive the ids of every hit on the page, including hits
						// whose SearchResult was dropped.
						json = await PerformActions(
						   [.. searchQuery.OnCompleteBatchActions],
						   json,
						   searchQuery.DossierId,
							searchQuery.Id,
							searchQuery.UserId,
							page.Documents.Select(x => x.DocumentId)
						);

						page = await _elasticService
						   .GetSearchResultsByScrollIdAsync<SearchQueryElasticResult>(
							  searchQuery.ScrollId,
							  _elasticSettings.ScrollDuration
						   );

						// The scroll id is refreshed from every response so the next request uses
						// the newest cursor. An empty page still updates it before ending the
						// loop.
						searchQuery.UpdateScrollId(page.ScrollId);
						if (page.Documents.Count == 0)
						{
							keepGoing = false;
							break;
						}
					}

					// The merged JSON from the completion actions is discarded; only their side
					// effects remain.
					await PerformActions(
						[.. searchQuery.OnCompletionActions],
						json,
						searchQuery.DossierId,
						searchQuery.Id,
						searchQuery.UserId
					);

					searchQuery.UpdateState(SearchQueryState.Completed);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Something went wrong while doing search: {Message}", ex.Message);
				searchQuery.UpdateState(SearchQueryState.Failed);
			}
			finally
			{
				// Saving in finally persists the final state and the last scroll id on both
				// success and failure.
				await _searchQueryRepository.UpdateEntity(searchQuery);
			}
		}

		/// <summary>
		/// Performs the  actions in the list sequentially.
		///  The action result will then serve as input for the following action
		/// </summary>
		/// <exception cref="Exception"></exception>
		private async Task<string> PerformActions(
			List<ActionPayload> actionPayloads,
			string json,
			int dossierId,
			Guid QueryId,
			Guid userId,
			IEnumerable<Guid>? documentIds = null
		)
		{
			if (actionPayloads.Count == 0)
			{
				return json;
			}

			try
			{
				foreach (ActionPayload action in actionPayloads)
				{
					// A payload type with no registered handler is skipped, and json is left
					// unchanged.
					var handler = _actionFactory.GetAction(action.Type);

					if (handler != null)
					{
						// Blank text gives the handler a null PayloadJson. Otherwise the
						// accumulated JSON is parsed again for each handler, so each one sees the
						// merged output of the handlers before it.
						var jsonNode = string.IsNullOrWhiteSpace(json) ? null : JsonNode.Parse(json);
						var context = new ActionContext(dossierId, QueryId, documentIds, userId, jsonNode);

						var tempResult = await handler.HandleAsync(context).ConfigureAwait(false);
						json = JsonParser.MergeJsonPreferFirst(json, tempResult);
					}
				}

				return json;
			}
			catch (Exception ex)
			{
				// The error is logged and rethrown, so the caller's catch marks the query Failed.
				_logger.LogError(ex, "Something went wrong wile performing actions.");
				throw;
			}
		}
	}
}
