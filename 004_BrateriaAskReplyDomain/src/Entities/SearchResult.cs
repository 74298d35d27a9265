/*
 * Links one dossier document and its ElasticDocumentId to the search query that found it,
 * recording the dossier id too. Create is the public way in and always succeeds, setting only the
 * key SearchQueryId and leaving the SearchQuery reference unset.
 */
using Brateria.Common.Crosscutting.Primitives;
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.AskReply.Domain.Entities;

public sealed class SearchResult : Entity
{
    public Guid DossierDocumentId { get; private set; }
    public Guid ElasticDocumentId { get; private set; }

    public Guid SearchQueryId { get; private set; }
    public SearchQuery SearchQuery { get; private set; }
    /// <summary>
    /// Stored as passed rather than read from the linked query, so nothing ensures it matches that
    /// query's DossierId.
    /// </summary>
    public int DossierId { get; private set; }

    private SearchResult() { }

    private SearchResult(
        Guid dossierDocumentId,
        Guid elasticDocumentId,
        Guid searchQueryId,
        int dossierId
    )
        : base(Guid.NewGuid())
    {
        DossierDocumentId = dossierDocumentId;
        ElasticDocumentId = elasticDocumentId;
        SearchQueryId = searchQueryId;
        DossierId = dossierId;
    }

    private SearchResult(
        Guid dossierDocumentId,
        Guid elasticDocumentId,
        Guid searchQueryId,
        SearchQuery searchQuery,
        int dossierId
    )
        : base(Guid.NewGuid())
    {
        DossierDocumentId = dossierDocumentId;
        ElasticDocumentId = elasticDocumentId;
        SearchQueryId = searchQueryId;
        DossierId = dossierId;
        SearchQuery = searchQuery;
    }

    /// <summary>
    /// No argument is checked; empty Guids and any dossier id pass through unchanged.
    /// </summary>
    public static Result<SearchResult> Create(
        Guid dossierDocumentId,
        Guid elasticDocumentId,
        Guid searchQueryId,
        int dossierId
    )
    {
        return Result<SearchResult>.Success(
            new SearchResult(
                dossierDocumentId,
                elasticDocumentId,
                searchQueryId,
                dossierId
            )
        );
    }
}
