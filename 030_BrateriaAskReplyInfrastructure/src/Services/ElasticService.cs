using System.Globalization;
using Elastic.Clients.Elasticsearch;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Application.V1.SearchQuery.Models.Results;
using Brateria.DossierManager.Contracts.V1.Constants;

namespace Brateria.AskReply.Infrastructure.Services;

/// <summary>
/// Scroll search over the dossier documents, on the same indices and routing as the
/// Elasticsearch connector.
/// </summary>
public class ElasticService : IElasticService
{
    private readonly ElasticsearchClient _elasticClient;

    public ElasticService(ElasticsearchClient elasticClient)
    {
        _elasticClient = elasticClient;
    }

    private static string UnifiedIndexPattern => ElasticSearchConstants.IndexName + "*";

    /// <summary>
    /// Matches the query text against the content of the documents of one dossier; throws
    /// FormatException when the dossier id is not an integer.
    /// </summary>
    public async Task<ScrollSearchInitiateResult<T>> InitiateScrollSearchAsync<T>(string dossierId, string query, string scrollDuration)
        where T : class
    {
        var dossierIdAsInt = int.Parse(dossierId, CultureInfo.InvariantCulture);

        var response = await _elasticClient.SearchAsync<T>(s => s
            .Indices(UnifiedIndexPattern)
            .Routing(dossierId)
            .Scroll(scrollDuration)
            .Query(q => q
                .Bool(b => b
                    .Must(m => m
                        .Match(mt => mt
                            .Field("content")
                            .Query(query)))
                    .Filter(f => f
                        .Term(t => t
                            .Field("dossierId")
                            .Value(dossierIdAsInt))))));

        if (!response.IsValidResponse)
        {
            throw new InvalidOperationException(
                $"Failed to start the scroll search for dossier {dossierId}, Elastic debug information: " +
                response.DebugInformation);
        }

        // A missing scroll id stays null, which tells the caller that no next page can be asked.
        return new ScrollSearchInitiateResult<T>(response.ScrollId?.ToString()!, response.Total, response.Documents.ToList());
    }

    public async Task<ScrollSearchResult<T>> GetSearchResultsByScrollIdAsync<T>(string scrollId, string? scrollDuration)
        where T : class
    {
        var request = new ScrollRequest
        {
            ScrollId = scrollId,
            Scroll = scrollDuration
        };

        var response = await _elasticClient.ScrollAsync<T>(request);

        if (!response.IsValidResponse)
        {
            throw new InvalidOperationException(
                "Failed to get the next page of the scroll search, Elastic debug information: " +
                response.DebugInformation);
        }

        return new ScrollSearchResult<T>(response.ScrollId?.ToString()!, response.Documents.ToList());
    }
}
