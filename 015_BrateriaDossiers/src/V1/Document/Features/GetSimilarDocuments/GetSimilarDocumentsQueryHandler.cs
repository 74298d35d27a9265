/*
 * Returns the documents that share a similarity group with a given document in a dossier. When
 * Elasticsearch is switched off in the settings, the documents are mapped exactly as loaded.
 * Otherwise the stored similarity scores for the document are also loaded and copied onto every
 * other document in the group before mapping.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Connectors.ElasticSearch.Services;
using Brateria.Core.Settings;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Features.GetSimilarDocuments;

internal sealed class GetSimilarDocumentsQueryHandler 
    : IRequestHandler<GetDocumentMLTResultsQuery, IEnumerable<GetDocumentResponseDto>>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IElasticService _elasticService;
    private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator;
    
    /// <summary>
    /// This flag is read once from ElasticSearchSettings.EnableElastic when the handler is
    /// constructed.
    /// </summary>
    private readonly bool _elasticEnabled;

    public GetSimilarDocumentsQueryHandler(
        IDocumentRepository documentRepository, 
        IElasticService elasticService,
        ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator,
        ElasticSearchSettings elasticSearchSettings)
    {
        _documentRepository = documentRepository;
        _elasticService = elasticService;
        _documentCreator = documentCreator;
        _elasticEnabled = elasticSearchSettings.EnableElastic;
    }

    public async Task<IEnumerable<GetDocumentResponseDto>> Handle(GetDocumentMLTResultsQuery query, CancellationToken cancellationToken)
    {
        if (_elasticEnabled is false)
        {
            return await (await _documentRepository.GetDocumentsBySimilarityGroupIdsAsync(query.DocumentId, query.DossierId)).SelectAsync(_documentCreator.CreateAsync);
        }

        var documents = await _documentRepository.GetDocumentsBySimilarityGroupIdsAsync(query.DocumentId, query.DossierId);
        // Both calls use the same document and dossier ids, so the scores relate to the same
        // document the group was loaded for.
        var results = await _documentRepository.GetSimilaritiesForDocumentAsync(query.DocumentId, query.DossierId);
        
        foreach (var dbDoc in documents)
        {
            // The queried document is skipped, so it keeps the score it was loaded with.
            if (dbDoc.Id != query.DocumentId)
            {
                // This is a linear search per document, and the first matching entry wins. When no
                // entry matches, the document's score is left unchanged.
                var similarity = results.FirstOrDefault(s => s.DocumentId == dbDoc.Id);
                if (similarity != default)
                {
                    dbDoc.SimilarityScore = similarity.SimilarityScore;
                }
            }
        }
        
        return await documents.SelectAsync(_documentCreator.CreateAsync);
    }
}
