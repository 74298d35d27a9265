/*
 * Holds one pair of documents and the local score they reached.
 */
namespace Brateria.Connectors.ElasticSearch.Models;

public class DocumentSimilarityResult
{
    public Guid DocAId { get; set; }
    public Guid DocBId { get; set; }
    public double SimilarityScore { get; set; }
}
