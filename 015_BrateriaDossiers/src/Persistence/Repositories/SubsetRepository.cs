/*
 * Persists and queries dossier subsets through the shared dossiers database context, with one save
 * per public method. Each method that changes an existing subset first loads it by id and throws
 * DBConcurrencyException if it is gone. Membership changes and single deletes load the subset with
 * its documents, while field updates load it alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class SubsetRepository : ISubsetRepository
{
  private readonly IDossiersDbContext _dossierDbContext;

  public SubsetRepository(IDossiersDbContext dossierDbContext)
  {
    _dossierDbContext = dossierDbContext;
  }

  /// <summary>
  /// The id is read after SaveChangesAsync, so a key assigned on save is included in the result.
  /// </summary>
  public async Task<Guid> CreateSubsetAsync(Subset subset)
  {
    _dossierDbContext.Subsets.Add(subset);
    await _dossierDbContext.SaveChangesAsync();
    return subset.Id;
  }

  public async Task AddDocumentsToSubsetAsync(Guid subsetId, IReadOnlyCollection<Guid> documentIds)
  {
    // A missing subset is reported as a concurrency failure, on the assumption that another caller
    // deleted it.
    var subsetDb = await GetSubsetIncludingDocumentsByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    var oldDocumentIds = subsetDb.Documents.Select(d => d.Id).ToList();

    // Except has set semantics, so ids already linked and repeated input ids are dropped; for
    // existing {A, B} and input {B, C, C}, only C remains.
    var documendIdsToAdd = documentIds
      .Except(oldDocumentIds)
      .ToList();

    // Only documents from the subset's own dossier are fetched, so ids from another dossier or
    // with no matching row are skipped without error.
    var documents = await _dossierDbContext.Documents
      .Where(d => d.DossierId == subsetDb.DossierId && documendIdsToAdd.Contains(d.Id))
      .ToListAsync();

    subsetDb.Documents.AddRange(documents);

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task RemoveDocumentsFromSubsetAsync(Guid subsetId, IReadOnlyCollection<Guid> documentIds)
  {
    var subsetDb = await GetSubsetIncludingDocumentsByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    // Ids that are not linked to the subset are ignored, and an empty list leaves the subset
    // unchanged.
    subsetDb.Documents.RemoveAll(d => documentIds.Contains(d.Id));

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task UpdateSubsetCommentAsync(Guid subsetId, string? comment)
  {
    // Empty or whitespace-only comments such as "  " are stored as null, so a blank comment clears
    // the field.
    if (string.IsNullOrWhiteSpace(comment))
    {
      comment = null;
    }
    var subsetDb = await GetSubsetByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    subsetDb.Comment = comment;

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task UpdateSubsetNameAsync(Guid subsetId, string subsetName)
  {
    var subsetDb = await GetSubsetByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    subsetDb.Name = subsetName;

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task UpdateSubsetTagsAsync(Guid subsetId, string[] tags)
  {
    var subsetDb = await GetSubsetByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    subsetDb.Tags = tags;

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task UpdateUserStatusAsync(Guid subsetId, Guid userStatusKey)
  {
    var subsetDb = await GetSubsetByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    subsetDb.UserStatusKey = userStatusKey;

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task<string[]> GetUsedSubsetTagsByDossierIdAsync(int dossierId)
  {
    // Rows with null Tags are excluded, and whole tag arrays are de-duplicated in the query.
    var allsubsetTags = await _dossierDbContext.Subsets
      .Where(s => s.DossierId == dossierId && s.Tags != null)
      .Select(s => s.Tags)
      .Distinct()
      .ToListAsync();
    // The arrays are flattened and de-duplicated again in memory, so ["a","b"] and ["b","c"] give
    // a, b and c.
    var flattendTags = allsubsetTags.SelectMany(s => s);

    return flattendTags
      .Distinct()
      .ToArray();
  }

  public async Task<IReadOnlyCollection<Subset>> GetSubsetsByDossierIdAsync(int dossierId)
  {
    return await _dossierDbContext.Subsets
      .Where(s => s.DossierId == dossierId)
      .OrderBy(s => s.Name)
      .ToListAsync();
  }

  public async Task<Subset?> GetSubsetByIdAsync(Guid subsetId)
  {
    return await _dossierDbContext.Subsets
      .FirstOrDefaultAsync(d => d.Id == subsetId);
  }

  /// <summary>
  /// Documents must be loaded for the membership changes and for DeleteSubset to see and change the
  /// existing links.
  /// </summary>
  private async Task<Subset?> GetSubsetIncludingDocumentsByIdAsync(Guid subsetId)
  {
    return await _dossierDbContext.Subsets
      .Include(s => s.Documents)
      .FirstOrDefaultAsync(d => d.Id == subsetId);
  }

  public async Task DeleteSubset(Guid subsetId)
  {
    var subsetDb = await GetSubsetIncludingDocumentsByIdAsync(subsetId)
                   ?? throw new DBConcurrencyException(ExceptionMessages.SubsetWithIdDoesNotExistAnymore.FormatWith(subsetId));

    // The loaded documents are detached from the subset before it is removed, and both changes are
    // saved together.
    subsetDb.Documents.Clear();
    _dossierDbContext.Subsets.Remove(subsetDb);

    await _dossierDbContext.SaveChangesAsync();
  }

  public async Task DeleteSubsetsByDossierId(int dossierId)
  {
    // RemoveRange enumerates this query and loads every matching subset before deleting; a dossier
    // with none saves nothing.
    var subsets = _dossierDbContext.Subsets.Where(s => s.DossierId == dossierId);
    _dossierDbContext.Subsets.RemoveRange(subsets);

    await _dossierDbContext.SaveChangesAsync();
  }
}
