using Brateria.Connectors.ElasticSearch.Services;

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
        Assert.Equal(99, ElasticService.CalculateRatcliffObershelpSimilarity("zelfde tekst", "zelfde  tekst"));
        // Words compare ordinally, so case makes them differ.
        Assert.Equal(0, ElasticService.CalculateRatcliffObershelpSimilarity("Aanvraag", "aanvraag"));
    }
}
