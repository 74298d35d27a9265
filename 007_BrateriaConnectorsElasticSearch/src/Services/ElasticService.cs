/*
 * Reads, compares and deletes a dossier's documents in Elasticsearch, routing every request by the
 * dossier id. Similarity runs in two stages: a more-like-this query picks up to 100 candidates
 * from the same dossier, then each new pair gets a local word-level score. That score comes from
 * the longest run of shared words, found with a suffix array and an LCP array. A pair set kept on
 * the scoped instance means each unordered pair is scored at most once per instance. Failed
 * searches throw with Elastic's debug text, while failed deletes only log a warning.
 */
using System.Globalization;
using Elastic.Clients.Elasticsearch;
using Elastic.Clients.Elasticsearch.Core.Search;
using Elastic.Clients.Elasticsearch.QueryDsl;
using Elastic.Transport.Products.Elasticsearch;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Connectors.ElasticSearch.Models;
using Brateria.DossierManager.Contracts.V1.Constants;

namespace Brateria.Connectors.ElasticSearch.Services;

[ScopedLifetime]
public class ElasticService : IElasticService
{
    private readonly ElasticsearchClient _elasticClient;
    private readonly ILogger<ElasticService> _logger;

    /// <summary>
    /// Holds every unordered pair of document ids this instance has already scored, so a pair is
    /// compared once: after A is scored against B, scoring B later skips A. The set lives as long
    /// as the scoped instance and is never cleared.
    /// </summary>
    private readonly HashSet<(Guid, Guid)> _ratcliffComparedPairs = [];

    public ElasticService(ElasticsearchClient elasticClient, ILogger<ElasticService> logger)
    {
        _elasticClient = elasticClient;
        _logger = logger;
    }

    /// <summary>
    /// The trailing wildcard targets every index whose name starts with the constant.
    /// </summary>
    private static string UnifiedIndexPattern => ElasticSearchConstants.IndexName + "*";

    /// <summary>
    /// Returns the raw client response without checking it, so callers must inspect it themselves;
    /// the routing must match the value used at index time to reach the right shard.
    /// </summary>
    public async Task<GetResponse<T>> GetDocumentByIdAsync<T>(string routingId, Guid id) where T : class
    {
        return await _elasticClient.GetAsync<T>(id.ToString(), g => g
            .Index(UnifiedIndexPattern)
            .Routing(routingId)
        );
    }

    public async Task<List<ElasticDocument>> GetAllDocumentsAsync(string routingId)
    {
        // The routing string doubles as the dossier id and is parsed so the term filter can
        // compare it with the integer DossierId; a non-numeric or out-of-range value throws before
        // any request is sent.
        var dossierIdAsInt = int.Parse(routingId, CultureInfo.InvariantCulture);

        // Reads a single page of at most 10,000 hits, the default result window; no further pages
        // are fetched.
        var response = await _elasticClient.SearchAsync<ElasticDocument>(s => s
            .Index(UnifiedIndexPattern)
            .Routing(routingId)
            .Size(10000)
            .Query(q => q
                .Bool(b => b
                    .Filter(f => f
                        .Term(t => t
                            .Field(e => e.DossierId)
                            .Value(dossierIdAsInt))))
            ));

        // An invalid response throws instead of returning a partial list.
        if (!response.IsValidResponse)
        {
            throw new InvalidOperationException(
                $"Failed to retrieve documents for routing: {routingId}, Elastic debug information: " +
                response.DebugInformation);
        }

        if (_logger.IsEnabled(LogLevel.Debug))
        {
            _logger.LogDebug("Retrieved {Count} documents for routing {RoutingId}",
                response.Documents.Count,
                routingId);
        }

        return response.Documents.ToList();
    }

    /// <summary>
    /// Keeps candidates whose local score is at or above 70. Pairs already scored on this instance
    /// are skipped, so repeating the call for the same document returns fewer results or none.
    /// </summary>
    public async Task<List<DocumentSimilarityResult>> GetSimilarDocumentsAsync(string routingId,
        ElasticDocument document)
    {
        // Half of the selected query terms must match, at most 50 terms are taken from the
        // content, and a term counts even if it occurs once. The last constant is the cut applied
        // to the 0 to 99 local score.
        const double similarityThreshold = 50d;
        const int maxTerms = 50;
        const int minTermFreq = 1;
        const double ratcliffThreshold = 70d;

        var contentFieldArray = new[] { "content" };
        var similarityThresholdString = $"{similarityThreshold}%";
        // The like text is the document's own content, so the source document usually comes back
        // as a hit and is removed in the loop.
        var likeParts = new List<Like>
        {
            new(document.Content)
        };

        // The filter keeps hits inside the dossier without affecting their relevance score.
        var searchResponse = await _elasticClient.SearchAsync<ElasticDocument>(s => s
            .Index(UnifiedIndexPattern)
            .Routing(routingId)
            .Size(100)
            .Query(q => q
                .Bool(b => b
                    .Must(m => m
                        .MoreLikeThis(mlt => mlt
                            .Fields(contentFieldArray)
                            .Like(likeParts)
                            .MinimumShouldMatch(similarityThresholdString)
                            .MaxQueryTerms(maxTerms)
                            .MinTermFreq(minTermFreq)
                        )
                    )
                    .Filter(f => f
                        .Term(t => t
                            .Field(e => e.DossierId)
                            .Value(document.DossierId))
                    )
                )
            )
        );

        if (!searchResponse.IsValidResponse)
        {
            throw new InvalidOperationException(
                $"Failed to retrieve similar documents for Document ID: {document.DocumentId} " +
                $"(routing: {routingId}), Elastic debug information: {searchResponse.DebugInformation}");
        }

        if (searchResponse.Hits.Count == 0)
        {
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug("MLT yielded 0 hits for doc {DocId} routing {RoutingId}",
                    document.DocumentId,
                    routingId);
            }

            return new List<DocumentSimilarityResult>();
        }

        // Hits without a source are dropped, which the null-forgiving operators below rely on.
        var candidates = searchResponse.Hits
            .Select(hit => hit.Source)
            .Where(src => src != null)
            .ToList();

        var results = new List<DocumentSimilarityResult>();

        // The pair key orders the two ids with Guid.CompareTo, so A against B and B against A hit
        // the same entry. The pair is stored before it is scored, so a pair below the threshold is
        // not scored again either.
        foreach (var otherDocument in candidates)
        {
            // The search can return the source document itself; it is excluded by id. Pairs
            // already scored are skipped through the pair set.
            if (otherDocument!.DocumentId == document.DocumentId ||
                !_ratcliffComparedPairs.Add(document.DocumentId.CompareTo(otherDocument.DocumentId) < 0
                    ? (document.DocumentId, otherDocument.DocumentId)
                    : (otherDocument.DocumentId, document.DocumentId)))
            {
                continue;
            }

            var similarityScore =
                CalculateRatcliffObershelpSimilarity(document.Content!, otherDocument.Content!);
            // For example, "a b c d" against "x b c d e" shares "b c d", giving 2*3/9 = 0.667,
            // which becomes 66 and is dropped.
            if (similarityScore >= ratcliffThreshold)
            {
                results.Add(new DocumentSimilarityResult
                {
                    DocAId = document.DocumentId,
                    DocBId = otherDocument.DocumentId,
                    SimilarityScore = similarityScore
                });
            }
        }

        if (_logger.IsEnabled(LogLevel.Debug))
        {
            _logger.LogDebug("Doc {DocId} produced {SimilarCount} similar docs (candidates {CandidateCount})",
                document.DocumentId,
                results.Count,
                candidates.Count);
        }

        return results;
    }

    /// <summary>
    /// Deletes run one at a time in input order; a failed response only logs a warning, and the
    /// loop moves on to the next id.
    /// </summary>
    public async Task RemoveDocumentFromElastic(string routingId, IEnumerable<Guid> documentIds)
    {
        foreach (var documentId in documentIds)
        {
            var deleteResponse = await _elasticClient.DeleteAsync<ElasticDocument>(documentId, d => d
                .Index(UnifiedIndexPattern)
                .Routing(routingId));

            if (!deleteResponse.IsSuccess() && _logger.IsEnabled(LogLevel.Warning))
            {
                _logger.LogWarning(
                    "Failed to delete document in Elastic Search with Document ID: {DocumentId}, Debug information: {DebugInformation}",
                    documentId, deleteResponse.DebugInformation);
            }
        }
    }

    // --- Ratcliff/Obershelp string similarity helpers ---

    public static int CalculateRatcliffObershelpSimilarity(string content1, string content2)
    {
        // Splits on the space character only, so tabs and line breaks stay inside words; empty
        // entries are removed so that repeated spaces create no tokens.
        var words1 = content1.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var words2 = content2.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        var lcsBasedSimilarity = SuffixArrayLcsSimilarityWords(words1, words2);
        var asPercentage = lcsBasedSimilarity * 100d;

        // An exact match maps to 99, so results run from 0 to 99; two empty texts also land here
        // through the 1.0 case.
        if (Math.Abs(asPercentage - 100d) < 0.00001)
        {
            return 99;
        }

        return (int)Math.Floor(asPercentage);
    }

    private static double SuffixArrayLcsSimilarityWords(string[] words1, string[] words2)
    {
        var lcsLength = SuffixArrayLongestCommonSubstringWords(words1, words2);
        var totalLength = words1.Length + words2.Length;
        // When both lists are empty the texts count as identical, which also avoids dividing by
        // zero.
        if (totalLength is 0) return 1.0;

        return 2.0 * lcsLength / totalLength;
    }

    private static int SuffixArrayLongestCommonSubstringWords(string[] words1, string[] words2)
    {
        const string separator1 = "#";
        const string separator2 = "$";

        // The layout is words1, "#", words2, "$"; "a b" and "b c" give [a, b, #, b, c, $] with the
        // separator at index 2.
        var tokens = words1.Concat(new[] { separator1 }).Concat(words2).Concat(new[] { separator2 }).ToArray();

        var suffixArray = BuildSuffixArray(tokens);
        var lcp = BuildLCPArray(tokens, suffixArray);

        var maxLcp = 0;
        var words1Len = words1.Length;
        // The longest shared run is the largest lcp between sorted neighbours where one suffix
        // starts in words1 (below n1) and the other after the "#" (above n1). In the example, "b #
        // b c $" and "b c $" are neighbours with lcp 1, so the ratio is 2*1/4 and the score is 50.
        for (var i = 0; i < lcp.Length; i++)
        {
            var saVal1 = suffixArray[i];
            var saVal2 = suffixArray[i + 1];

            var isWords1Idx1 = saVal1 < words1Len;
            var isWords1Idx2 = saVal2 < words1Len;

            if ((isWords1Idx1 && saVal2 > words1Len) || (isWords1Idx2 && saVal1 > words1Len))
            {
                maxLcp = Math.Max(maxLcp, lcp[i]);
            }
        }

        return maxLcp;
    }

    /// <summary>
    /// Copies every suffix before sorting, so memory grows with the square of the token count.
    /// </summary>
    private static int[] BuildSuffixArray(string[] tokens)
    {
        var length = tokens.Length;
        var suffixes = new List<(string[] Suffix, int Index)>();
        for (var i = 0; i < length; i++)
        {
            var suffix = tokens.Skip(i).ToArray();
            suffixes.Add((suffix, i));
        }

        suffixes.Sort(static (a, b) => CompareTokenArrays(a.Suffix, b.Suffix));
        return suffixes.Select(static x => x.Index).ToArray();
    }

    /// <summary>
    /// Compares token by token with ordinal order; when one array is a prefix of the other, the
    /// shorter sorts first, so [b] comes before [b, c].
    /// </summary>
    private static int CompareTokenArrays(string[] a, string[] b)
    {
        var lenA = a.Length;
        var lenB = b.Length;
        var minLen = Math.Min(lenA, lenB);
        for (var i = 0; i < minLen; i++)
        {
            var cmp = string.Compare(a[i], b[i], StringComparison.Ordinal);
            if (cmp is not 0)
            {
                return cmp;
            }
        }

        return lenA.CompareTo(lenB);
    }

    /// <summary>
    /// Uses Kasai's method: lcp[r] counts the tokens shared by the suffixes at ranks r and r+1, and
    /// walking suffixes in text order lets each step reuse the previous length minus one.
    /// </summary>
    private static int[] BuildLCPArray(string[] tokens, int[] sa)
    {
        var n = tokens.Length;
        var rank = new int[n];
        for (var i = 0; i < n; i++)
        {
            rank[sa[i]] = i;
        }

        var lcp = new int[n - 1];
        var kHeight = 0;
        for (var i = 0; i < n; i++)
        {
            // The last-ranked suffix has no neighbour after it, so the carried length restarts.
            if (rank[i] == n - 1)
            {
                kHeight = 0;
                continue;
            }

            var j = sa[rank[i] + 1];
            while (i + kHeight < n && j + kHeight < n && tokens[i + kHeight] == tokens[j + kHeight])
            {
                kHeight++;
            }

            lcp[rank[i]] = kHeight;

            // Dropping the first token still leaves at least kHeight-1 shared tokens with the next
            // pair, so matching resumes from there.
            if (kHeight > 0)
            {
                kHeight--;
            }
        }

        return lcp;
    }
}
