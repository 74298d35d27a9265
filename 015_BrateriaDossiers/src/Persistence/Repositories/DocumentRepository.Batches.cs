/*
 * Reads a dossier's documents in Id-ordered pages without change tracking, counts them, and holds
 * fixed groups of document states and file extensions.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    public async Task<IReadOnlyCollection<Document>> GetDocumentsByDossierIdBatchedAsNoTracking(int dossierId, int skip, int take)
    {
        // Ordering by Id before Skip and Take keeps the pages stable; with skip 100 and take 50,
        // the 101st to 150th documents by Id come back untracked, so edits to them are not saved.
        return await _dossierDbContext.Documents.Where(d => d.DossierId == dossierId).OrderBy(d => d.Id).Skip(skip).Take(take).AsNoTracking().ToListAsync();
    }

    public async Task<int> GetDocumentCountByDossierId(int dossierId)
    {
        // Uses the same DossierId filter as the batched read, so this count bounds the skip values
        // that still return rows.
        return await _dossierDbContext.Documents.CountAsync(d => d.DossierId == dossierId);
    }

    private static readonly List<DocumentState> _processStates = new()
    {
        DocumentState.Processing,
        DocumentState.Queued,
        DocumentState.Saving,
        DocumentState.Validating,
        DocumentState.ImportPending,
        DocumentState.Finalizing
    };

    private static readonly List<DocumentState> _errorStates = new()
    {
        DocumentState.Error,
        DocumentState.Failure
    };

    public static string[] _emailExtensions = new[] { ".msg", ".eml" };
    private static readonly string[] _archiveExtensions = new[] { ".zip", ".7z", ".rar" };
}
