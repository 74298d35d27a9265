/*
 * Links documents in one dossier that share a content hash to a single representative document.
 * Hashes that occur more than once are packed into batches whose document counts sum to at most
 * 500, with larger groups kept alone. Each batch is then resolved by one set-based database
 * update.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DocumentRepository : IDocumentRepository
{
    public async Task AssignDuplicatesAsync(int dossierId)
    {
        // Haal alle gegroepeerde documenten op die meer dan 1 keer voorkomen in het dossier
        var duplicates = await _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId && d.DocumentHash != null)
            .GroupBy(d => d.DocumentHash)
            .Select(g => new { Hash = g.Key, Count = g.Count() })
            .Where(x => x.Count > 1)
            .OrderByDescending(x => x.Count)
            .ToListAsync();

        // Nothing to link when no hash occurs twice, so the database is not touched again.
        if (duplicates.Count == 0)
            return;
        // Groups are packed greedily in descending size order; counts 600, 300, 250, 100 give
        // batches [600], [300], [250, 100].
        List<List<string>> batches = [];
        var currentBatch = new List<string>();
        var currentCount = 0;
        foreach (var dup in duplicates!)
        {
            // A group above 500 cannot share a batch, so the running batch is closed and the group
            // gets a batch of its own.
            if (dup.Count > 500)
            {
                // Als er groepen zijn die echt heel groot zijn (zeldzaam) of als de batch vol is
                batches.Add(currentBatch);
                currentBatch = [];
                currentCount = 0;
                batches.Add([dup.Hash]);
                continue;
            }

            // Als we door deze groep heen over het limiet gaan, begin dan een nieuwe batch
            if (currentCount + dup.Count > 500)
            {
                // Closing the batch here keeps each batch's summed count at or below 500.
                batches.Add(currentBatch);
                currentBatch = [];
                currentCount = 0;
            }

            currentBatch.Add(dup.Hash);
            currentCount += dup.Count;
        }

        if (currentBatch.Count != 0)
        {
            batches.Add(currentBatch);
        }
        foreach (var batch in batches)
        {
            // The representative for a hash is the document with the highest Accuracy, then an
            // Originele_aangifte declaration before others, then the highest Id. Every row in the
            // group stores that Id in DuplicateDocumentId, including the representative itself.
            // The Any filter limits the update to documents whose hash appears on another row of
            // the dossier.
            var docs = _dossierDbContext.Documents
                .Where(d => d.DossierId == dossierId && d.DocumentHash != null && batch.Contains(d.DocumentHash));

            // Update database
            await docs
                .Where(d => _dossierDbContext.Documents.Any(x => x.DossierId == dossierId &&
                                                                 x.DocumentHash == d.DocumentHash &&
                                                                 x.Id != d.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(d => d.DuplicateDocumentId, d => docs
                        .Where(p => p.DocumentHash == d.DocumentHash)
                        .OrderByDescending(p => p.Accuracy)
                        .ThenBy(p => p.DeclarationStatus == DeclarationStatus.Originele_aangifte ? 0 : 1)
                        .ThenByDescending(p => p.Id)
                        .First().Id));
        }
    }
}
