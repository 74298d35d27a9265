/*
 * Shape of an indexed document that ElasticService reads from search hits; its searches filter on
 * DossierId.
 */
namespace Brateria.Connectors.ElasticSearch.Models;

public class ElasticDocument
{
    public Guid Id { get; set; }

    public Guid DocumentId { get; set; }

    public Guid? GroupId { get; set; }

    public int DossierId { get; set; }

    public string Content { get; set; } = string.Empty;

    public double? SimilarityScore { get; set; }
}
