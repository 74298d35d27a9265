/*
 * Stores and reads dossier documents through the EF Core context. Creating a document first
 * reserves the next per-dossier number with a raw SQL update, then fills in the hierarchy and
 * order fields and saves the entity through EF. The read methods share one dossier or document
 * filter and differ in what else they drop: deleted rows, deduplicated rows, archive or zip
 * originals, or documents without a similarity group.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed partial class DocumentRepository(IDossiersDbContext dossierDbContext, ILogger<DocumentRepository> logger) : IDocumentRepository
{
    private readonly IDossiersDbContext _dossierDbContext = dossierDbContext;
    private readonly ILogger<DocumentRepository> _logger = logger;

    public async Task<Guid> CreateDocumentAsync(Document document)
    {
        var connection = _dossierDbContext.Database.GetDbConnection();
        await using var command = connection.CreateCommand();
        // The increment and the read of the new value happen in one UPDATE with RETURNING, so two
        // concurrent inserts into the same dossier cannot be handed the same number. Example:
        // NextDocumentNumber 7 becomes 8 and 8 is returned.
        command.CommandText = """
              UPDATE "Dossiers"."Dossier"
              SET "NextDocumentNumber" = "NextDocumentNumber" + 1
              WHERE "Id" = @dossierId
              RETURNING "NextDocumentNumber"
              """;
        var dossierIdParameter = command.CreateParameter();
        dossierIdParameter.ParameterName = "@dossierId";
        dossierIdParameter.Value = document.DossierId;
        command.Parameters.Add(dossierIdParameter);

        // The command comes from the raw DbConnection, so the connection must be opened here; the
        // finally block closes it even when the UPDATE throws.
        await _dossierDbContext.Database.OpenConnectionAsync();
        object? allocatedDocumentNumber;
        try
        {
            allocatedDocumentNumber = await command.ExecuteScalarAsync();
        }
        finally
        {
            await _dossierDbContext.Database.CloseConnectionAsync();
        }

        // ExecuteScalar yields null when the UPDATE matched no row, which means no dossier has
        // that id, and DBNull when the returned column is null.
        if (allocatedDocumentNumber is null || allocatedDocumentNumber is DBNull)
        {
            throw new InvalidOperationException($"Could not allocate a document number for Dossier with Id: {document.DossierId}. The dossier was not found.");
        }

        // Convert.ToInt32 accepts whatever integer type the provider returns for the column.
        document.DocumentId = Convert.ToInt32(allocatedDocumentNumber, CultureInfo.InvariantCulture);
        // A hierarchy string the caller already set is kept as is; only an empty one is derived
        // from the number. Example: allocated 8 gives HierarchyString "8" and OrderIndex 8.
        if (string.IsNullOrWhiteSpace(document.HierarchyString))
        {
            document.HierarchyString = $"{document.DocumentId}";

            if (int.TryParse(document.HierarchyString, out int numericOrderedHierarchyString))
            {
                document.OrderIndex = numericOrderedHierarchyString;
            }
        }

        // The entity is added only after DocumentId is set, so the inserted row carries the
        // reserved number.
        _dossierDbContext.Documents.Add(document);
        await _dossierDbContext.SaveChangesAsync();

        _logger.LogDebug("Allocated DocumentId {DocumentId} for Dossier with Id: {DossierId}", document.DocumentId, document.DossierId);

        // Returns the entity's Guid key, not the per-dossier DocumentId.
        return document.Id;
    }

    /// <summary>
    /// Because the flags are compared with != true, a null IsRemovedWithDeduplication or IsDeleted
    /// counts as kept. Any archive extension is dropped here, whatever IsZipRelatedToDoc says.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdAsync(int dossierId)
    {
        return await _dossierDbContext.Documents
            .Include(d => d.Subsets)
            .Where(d => d.DossierId == dossierId
                        && !FileExtensionConstants.ArchiveFileTypes.Contains(d.OriginalFileExtension)
                        && d.IsRemovedWithDeduplication != true
                        && d.IsDeleted != true)
            .ToListAsync();
    }

    /// <summary>
    /// Applies no deletion or deduplication filter, so it returns ids of deleted and deduplicated
    /// documents too.
    /// </summary>
    public async Task<IEnumerable<Guid>> GetAllDocumentIdsByDossierId(int dossierId)
    {
        return await _dossierDbContext.Documents
        .Where(d => d.DossierId == dossierId)
        .Select(d => d.Id)
        .ToListAsync();
    }

    /// <summary>
    /// Filters only by dossier and the deletion flag, so deduplicated and archive documents are
    /// included.
    /// </summary>
    public async Task<IEnumerable<Document>> GetAllRootDocuments(int dossierId)
    {
        return await _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId && d.IsDeleted != true)
            .ToListAsync();
    }

    /// <summary>
    /// Yields null when the id is unknown or the document is deleted.
    /// </summary>
    public async Task<Document> GetDocumentIncludingDossier(Guid documentId)
    {
        return await _dossierDbContext.Documents
            .Where(d => d.Id == documentId && d.IsDeleted != true)
            .Include(d => d.Dossier)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Like GetDocumentIncludingDossier, but also loads Files; it yields null in the same cases.
    /// </summary>
    public async Task<Document> GetDocumentIncludingDossierAndFiles(Guid documentId)
    {
        return await _dossierDbContext.Documents
            .Where(d => d.Id == documentId && d.IsDeleted != true)
            .Include(d => d.Dossier)
            .Include(d => d.Files)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Unlike GetDocumentsByDossierIdAsync, this keeps a zip original when IsZipRelatedToDoc is
    /// true. It filters only ZipFileTypes, not ArchiveFileTypes.
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdAllTypesAsync(int dossierId)
    {
        return await _dossierDbContext.Documents
            .Include(d => d.Subsets)
            .Where(d => d.DossierId == dossierId && d.IsRemovedWithDeduplication != true && d.IsDeleted != true && (!FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension) ||
                                                                                                                   (FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension) && d.IsZipRelatedToDoc)))
            .ToListAsync();
    }

    /// <summary>
    /// Similar documents <see cref="Document"/>, leaving out zip file originals whose IsZipRelatedToDoc is false
    /// </summary>
    public async Task<IReadOnlyCollection<Document>> GetSimilarDocumentsByDossierIdAsync(int dossierId)
    {
        // Same filter as GetDocumentsByDossierIdAllTypesAsync, plus a required SimilarityGroupId.
        return await _dossierDbContext.Documents
            .Include(d => d.Subsets)
            .Where(d => d.DossierId == dossierId
                   && d.IsRemovedWithDeduplication != true
                   && d.IsDeleted != true
                   && d.SimilarityGroupId != null
                   && (!FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension)
                       || (FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension) && d.IsZipRelatedToDoc)))
            .ToListAsync();
    }
}
