/*
 * Checks ElasticService's document similarity in two ways: the word-based score on its own, and
 * GetSimilarDocumentsAsync against a local ElasticServer process holding two documents of one
 * dossier. The second test starts the server through ApiHost on a free port and indexes both
 * documents over HTTP. It then calls the service once per document to show a pair is reported even
 * when only one side's search finds the other.
 */
using System.Net.Http.Json;
using Elastic.Clients.Elasticsearch;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Connectors.ElasticSearch.Models;
using Brateria.Connectors.ElasticSearch.Services;
using Brateria.Tests.Api;

namespace Brateria.Tests.ConnectorsElasticSearch;

public sealed class SimilarityTests
{
    [Fact]
    public void Score_is_twice_the_longest_shared_word_run_over_all_words_floored_and_capped_at_99()
    {
        // 10 and 10 words sharing the run "c d e f g h i" (7 words): 14 / 20 = 70.
        Assert.Equal(70, ElasticService.CalculateRatcliffObershelpSimilarity(
            "a b c d e f g h i j", "x c d e f g h i y z"));
        // 11 and 10 words sharing 7: 14 / 21 = 66.67, floored.
        Assert.Equal(66, ElasticService.CalculateRatcliffObershelpSimilarity(
            "a b c d e f g h i j k", "x c d e f g h i y z"));
        // Equal word lists would score 2 × 2 / 4 = 100, which the cap lowers to 99; the doubled
        // space must therefore add no empty word.
        Assert.Equal(99, ElasticService.CalculateRatcliffObershelpSimilarity("zelfde tekst", "zelfde  tekst"));
        // Words compare ordinally, so case makes them differ.
        Assert.Equal(0, ElasticService.CalculateRatcliffObershelpSimilarity("Aanvraag", "aanvraag"));
    }

    [Fact]
    public async Task A_pair_found_only_by_the_later_documents_search_is_still_scored()
    {
        // The short text holds under half of the long one's terms, so only its own search finds the long one.
        var url = $"http://127.0.0.1:{ApiHost.FreePort()}";
        using var standIn = await ApiHost.StartStandInAsync("ElasticServer.dll", url);
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri(url) };
            const string shortText = "het onderhoud van de wegen en het onderhoud van de bruggen en het onderhoud van de dijken";
            var longDocument = new ElasticDocument { Id = Guid.NewGuid(), DocumentId = Guid.NewGuid(), DossierId = 7, Content = shortText + " dit college besluit daarom volgend jaar tot herstel langs noordkust" };
            var shortDocument = new ElasticDocument { Id = Guid.NewGuid(), DocumentId = Guid.NewGuid(), DossierId = 7, Content = shortText };
            foreach (var document in new[] { longDocument, shortDocument })
            {
                (await http.PutAsJsonAsync($"default-documents-1/_doc/{document.Id}?routing=7",
                    new { id = document.Id, documentId = document.DocumentId, dossierId = 7, content = document.Content })).EnsureSuccessStatusCode();
            }

            var service = new ElasticService(new ElasticsearchClient(new ElasticsearchClientSettings(new Uri(url))), NullLogger<ElasticService>.Instance);
            // Searching from the long document yields nothing and searching from the short one
            // yields one pair, so the pair is reported once across both calls.
            Assert.Empty(await service.GetSimilarDocumentsAsync("7", longDocument));
            var similar = Assert.Single(await service.GetSimilarDocumentsAsync("7", shortDocument));

            // 77 follows from the score rule: the short text has 17 words and the long one 27,
            // sharing the whole 17-word run, so 34 / 44 = 77.27, floored. DocA is the document
            // searched from.
            Assert.Equal((shortDocument.DocumentId, longDocument.DocumentId, 77d), (similar.DocAId, similar.DocBId, similar.SimilarityScore));
        }
        finally
        {
            // Killed with its process tree in finally, so a failed assertion does not leave the
            // server running; the using then releases the handle.
            standIn.Kill(entireProcessTree: true);
        }
    }
}
