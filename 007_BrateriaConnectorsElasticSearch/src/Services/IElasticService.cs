using Elastic.Clients.Elasticsearch;
using Brateria.Connectors.ElasticSearch.Models;

namespace Brateria.Connectors.ElasticSearch.Services;

/// <summary>
/// Every routingId is a dossier id as a string. GetAllDocumentsAsync parses it as an integer.
/// </summary>
public interface IElasticService
{
    /// <summary>
    ///     Retrieves a single document from Elastic Search with the given Id and ElasticDocument Class
    /// </summary>
    /// <param name="routingId">
    ///     Unique identifier of the dossier, used as the routing value of the request.
    /// </param>
    Task<GetResponse<T>> GetDocumentByIdAsync<T>(string routingId, Guid id) where T : class;

    /// <summary>
    ///     Returns all documents in the given dossier (identified by <paramref name="routingId"/>).
    /// </summary>
    /// <param name="routingId">
    ///     Unique identifier of the dossier, used as the routing value of the request.
    /// </param>
    Task<List<ElasticDocument>> GetAllDocumentsAsync(string routingId);

    /// <summary>
    ///     Retrieves a list of documents that are similar to a given document within a specific routing context.
    /// </summary>
    /// <param name="routingId">
    ///     Unique identifier of the dossier, used as the routing value of the request.
    /// </param>
    /// <param name="document">
    ///     The ElasticDocument that serves as the base for finding similar documents within
    ///     the specified routing context.
    /// </param>
    Task<List<DocumentSimilarityResult>> GetSimilarDocumentsAsync(
        string routingId,
        ElasticDocument document);

    /// <summary>
    ///     Removes one or more documents from Elasticsearch based on the provided routing ID and document IDs.
    /// </summary>
    /// <param name="routingId">
    ///     Unique identifier of the dossier whose documents are being removed,
    ///     used as the routing value of each delete request.
    /// </param>
    /// <param name="documentIds">
    ///     A collection of document identifiers to be deleted from Elasticsearch for the specified routing context.
    /// </param>
    Task RemoveDocumentFromElastic(string routingId, IEnumerable<Guid> documentIds);
}
