using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    /// <summary>
    /// Sets DuplicateCount of every document in the dossier that has a hash to the number of other
    /// documents in the dossier with the same hash, counted over the same documents as
    /// GetDocumentsByHash (not deleted, zip originals left out). For example, 3 documents with one
    /// hash each get a count of 2. Runs as one set-based update, so tracked entities keep their old
    /// values.
    /// </summary>
    public async Task SetDuplicateCountOfDossier(int dossierId)
    {
        var counted = _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId && d.DocumentHash != null)
            .Where(d => d.IsDeleted != true)
            .Where(d => !(FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension)
                          && (d.Id == d.RootDocumentId
                              || (d.RootDocumentId == null && d.IsZipRelatedToDoc == false))));

        await counted.ExecuteUpdateAsync(s => s
            .SetProperty(d => d.DuplicateCount,
                d => counted.Count(other => other.DocumentHash == d.DocumentHash) - 1));
    }
}
