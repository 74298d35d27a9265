/*
 * Loads one non-removed dossier with its tenant, assigned users, creator, export file-name setting
 * and groups, and counts its documents in the same database query. It rejects the dossier if it
 * belongs to another tenant, stores the count on the entity and fills in its status history before
 * returning it.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Resources;
using System.Linq;
using System.Text.Json;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    private async Task<Dossier> FetchExistingDossier(int dossierId, Guid externalTenantId)
    {
        // The count excludes deleted documents, zip-type files and documents whose
        // IsRemovedWithDeduplication is true; a null flag still counts.
        var dossierWithCountData = await _dossierDbContext
            .Dossiers
            .Include(d => d.Tenant)
            .Include(d => d.AssignedUsers)
            .Include(d => d.CreatedByUser)
            .Include(d => d.ExportFileNameSetting)
            .Include(d => d.Groups)
            .Where(d => !d.IsRemoved && d.Id == dossierId)
            .Select(d => new
            {
                Dossier = d,
                DocumentCount = d.Documents.Count(d => d.IsRemovedWithDeduplication != true && !d.IsDeleted && !FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension)),
            }).FirstOrDefaultAsync();

        // A missing or removed dossier gives a null projection, which becomes
        // KeyNotFoundException.
        var existingDossier = dossierWithCountData?.Dossier
            ?? throw new KeyNotFoundException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));

        // The tenant is checked only after loading, so another tenant's dossier raises
        // UnauthorizedAccessException, not not-found.
        if (existingDossier.Tenant.ExternalId != externalTenantId)
        {
            throw new UnauthorizedAccessException("Tenant mismatch");
        }

        existingDossier.DocumentCount = dossierWithCountData?.DocumentCount ?? 0;

        // The dossier is wrapped in a one-element collection to reuse the batch status-history
        // loader.
        await PopulateStatusHistoryAsync([existingDossier], false);

        return existingDossier;
    }
}
