using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Persistence.Extensions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed partial class DossierRepository(IDossiersDbContext dossierDbContext) : IDossierRepository
{
    private readonly IDossiersDbContext _dossierDbContext = dossierDbContext;

    public async Task DeleteDossierAsync(int id)
    {
        // ExecuteDeleteAsync runs the delete in the database straight away and bypasses the change
        // tracker. The SaveChangesAsync call that follows only flushes other pending tracked
        // changes.
        await dossierDbContext.Dossiers
            .Where(d => d.Id == id)
            .ExecuteDeleteAsync();
        await dossierDbContext.SaveChangesAsync();
    }

    public async Task UpdateDossier()
    {
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Only dossiers of the tenant that are not removed are returned, newest first. Status history
    /// is loaded afterwards for all of them in one call.
    /// </summary>
    public async Task<IReadOnlyCollection<Dossier>> GetAllDossiersAsync(Guid externalTenantId)
    {
        var dossiers = await dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Include(d => d.CreatedByUser)
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .Where(d => !d.IsRemoved)
            .OrderByDescending(d => d.Id)
            .ToListAsync();
        await PopulateStatusHistoryAsync(dossiers, false);
        return dossiers;
    }

    public async Task<IReadOnlyCollection<Dossier>> GetDossiersToDeleteToday()
    {
        // The cutoff is the server's local date. Any removed dossier whose planned date is today
        // or earlier is returned, so dossiers missed on earlier days are picked up again.
        var today = DateOnly.FromDateTime(DateTime.Today);

        // Only dossiers that are both marked removed and have a planned removal date qualify. A
        // removed dossier with no date is never returned.
        return await dossierDbContext.Dossiers
            .Where(d => d.IsRemoved == true &&
                        d.PlannedRemovalDate.HasValue &&
                        d.PlannedRemovalDate.Value <= today)
            .ToListAsync();
    }

    public async Task<bool> DossierExistsAsync(Guid externalTenantId, int dossierId)
    {
        // Removed dossiers count as not existing. AsNoTracking is used because only existence is
        // checked.
        return await dossierDbContext.Dossiers.AsNoTracking().AnyAsync(d =>
            !d.IsRemoved &&
            d.Id == dossierId && d.Tenant.ExternalId == externalTenantId);
    }

    public async Task<Dossier?> GetDossierByIdAsync(Guid externalTenantId, int dossierId)
    {
        var dossier = await dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Include(d => d.CreatedByUser)
            .Include(d => d.AssignedUsers)
            .FirstOrDefaultAsync(d =>
                !d.IsRemoved &&
                d.Id == dossierId &&
                d.Tenant.ExternalId == externalTenantId);
        // Status history is loaded only when a dossier was found.
        if (dossier != null)
            await PopulateStatusHistoryAsync([dossier], false);
        return dossier;
    }
    
    public async Task<Dossier?> GetDossierForStatusUpdateAsync(Guid externalTenantId, int dossierId)
    {
        // The dossier is looked up by id alone, and the tenant is checked afterwards. This lets a
        // missing dossier and a dossier of another tenant fail with different exceptions.
        var dossier = await dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Where(d => !d.IsRemoved && d.Id == dossierId)
            .FirstOrDefaultAsync();

        if (dossier == null)
        {
            throw new KeyNotFoundException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        }

        // A dossier that exists but belongs to another tenant is rejected instead of being
        // returned.
        if (dossier.Tenant.ExternalId != externalTenantId)
        {
            throw new UnauthorizedAccessException("Tenant mismatch");
        }
        
        await PopulateStatusHistoryAsync([dossier], false);
        return dossier;
    }

    public async Task<Dossier?> GetDossierByCaseId(Guid externalTenantId, string caseId)
    {
        // A null caseId returns null without querying the database.
        if (caseId == null!)
            return null;
        var dossier = await dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Include(d => d.CreatedByUser)
            .Include(d => d.AssignedUsers)
            .Where(d=>d.IsRemoved == false)
            .Where(d=>d.Tenant.ExternalId == externalTenantId)
            .Where(d=>d.CaseId == caseId)
            .FirstOrDefaultAsync();

        if (dossier != null)
            await PopulateStatusHistoryAsync([dossier], false);
        return dossier;
    }

    /// <summary>
    /// This returns the whole User entity, or null when the id is unknown.
    /// </summary>
    public async Task<User?> GetDossierOwnerExternalIdById(int createdByUserId)
    {
        return await dossierDbContext.Users.FirstOrDefaultAsync(u => u.Id == createdByUserId);
    }

    public async Task<int> CreateDossierAsync(Dossier dossier)
    {
        dossierDbContext.Dossiers.Add(dossier);
        // The Id is read after the save because the database generates it during SaveChangesAsync.
        await dossierDbContext.SaveChangesAsync();
        return dossier.Id;
    }

    /// <summary>
    /// Updates the name of a dossier.
    /// </summary>
    /// <param name="externalTenantId">The external tenant ID for security validation.</param>
    /// <param name="dossierId">The ID of the dossier to update.</param>
    /// <param name="dossierName">The new dossier name.</param>
    /// <exception cref="DBConcurrencyException">Thrown when the dossier is not found.</exception>
    public async Task UpdateDossierNameAsync(Guid externalTenantId, int dossierId, string dossierName)
    {
        // This reuses the tenant-scoped, tracked load, so a removed dossier or one from another
        // tenant counts as not found. Changing the returned entity and then saving persists only
        // that field.
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        dossier.Name = dossierName;
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the progress percentage of a dossier.
    /// </summary>
    /// <param name="externalTenantId">The external tenant ID for security validation.</param>
    /// <param name="dossierId">The ID of the dossier to update.</param>
    /// <param name="progressPercentage">The new progress percentage.</param>
    /// <exception cref="KeyNotFoundException">Thrown when the dossier is not found.</exception>
    public async Task UpdateDossierProgressAsync(Guid externalTenantId, int dossierId, double progressPercentage)
    {
        // Unlike the other update methods, this one throws KeyNotFoundException when the dossier
        // is missing.
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new KeyNotFoundException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        dossier.ProgressPercentage = progressPercentage;
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the applicant name of a dossier.
    /// </summary>
    /// <param name="externalTenantId">The external tenant ID for security validation.</param>
    /// <param name="dossierId">The ID of the dossier to update.</param>
    /// <param name="applicantName">The new applicant name.</param>
    /// <exception cref="DBConcurrencyException">Thrown when the dossier is not found.</exception>
    public async Task UpdateApplicantNameAsync(Guid externalTenantId, int dossierId, string? applicantName)
    {
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        dossier.ApplicantName = applicantName;
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the deadline of a dossier.
    /// </summary>
    /// <param name="externalTenantId">The external tenant ID for security validation.</param>
    /// <param name="dossierId">The ID of the dossier to update.</param>
    /// <param name="deadline">The new deadline date.</param>
    /// <exception cref="DBConcurrencyException">Thrown when the dossier is not found.</exception>
    public async Task UpdateDeadlineAsync(Guid externalTenantId, int dossierId, DateOnly deadline)
    {
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        dossier.Deadline = deadline;
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Updates the user status of a dossier status change.
    /// </summary>
    /// <param name="externalTenantId">The external tenant ID for security validation.</param>
    /// <param name="dossierId">The ID of the dossier to update.</param>
    /// <param name="userStatusKey">The new user status key.</param>
    /// <param name="userStatusEndDate">The new user status end date.</param>
    /// <exception cref="DBConcurrencyException">Thrown when the dossier is not found.</exception>
    public async Task UpdateUserStatusAsync(Guid externalTenantId, int dossierId, Guid userStatusKey, DateOnly? userStatusEndDate)
    {
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException(ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(dossierId));
        dossier.UserStatusKey = userStatusKey;
        dossier.UserStatusEndDate = userStatusEndDate;
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The given list becomes the full assignment: missing users are added and extra users are
    /// removed. An empty list therefore removes every assigned user. Users are compared by internal
    /// Id, and the result reports external ids.
    /// </summary>
    public async Task<(List<Guid> Added, List<Guid> Removed)> AssignToDossier(Guid externalTenantId, List<User> users, int dossierId)
    {
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException($"Dossier with ID {dossierId} does not exist.");
        
        // Convert users to int ids for comparison
        var currentUserIds = dossier.AssignedUsers.Select(u => u.Id).ToHashSet();
        var newUserIds = users.Select(u => u.Id).ToHashSet();
        
        // Users to add: those in `users` but not in the dossier
        var usersToAdd = users.Where(u => !currentUserIds.Contains(u.Id)).ToList();
        // Users to remove: those in the dossier but not in the new assignment
        var usersToRemove = dossier.AssignedUsers.Where(u => !newUserIds.Contains(u.Id)).ToList();

        // The add and remove lists are both computed from the original assignment before the
        // collection is changed. This keeps the two lists from affecting each other.
        if (usersToAdd.Count > 0)
        {
            foreach (var user in usersToAdd)
            {
                dossier.AssignedUsers.Add(user);
            }
        }
        
        if (usersToRemove.Count > 0)
        {
            foreach (var user in usersToRemove)
            {
                dossier.AssignedUsers.Remove(user);
            }
        }
        await dossierDbContext.SaveChangesAsync();
        var usersAssigned = usersToAdd.Select(x => x.ExternalId).ToList();
        var usersRemoved = usersToRemove.Select(x => x.ExternalId).ToList();
        return (usersAssigned, usersRemoved);
    }

    public async Task<(List<Guid>? GroupsAssigned, List<Guid>? GroupsRemoved)> AssignGroupsToDossier(Guid externalTenantId,
        List<Group> groups,
        int dossierId)
    {
        // This query does not filter on IsRemoved, so groups can still be changed on a removed
        // dossier. SingleOrDefault throws if more than one row matches.
        var dossier = await dossierDbContext.Dossiers
                          .Include(d => d.Groups)
                          .SingleOrDefaultAsync(d => d.Id == dossierId && d.Tenant.ExternalId == externalTenantId)
                      ?? throw new DBConcurrencyException($"Dossier with ID {dossierId} does not exist.");

        // Convert groups to int ids for comparison
        var currentGroupIds = dossier.Groups.Select(u => u.Id).ToHashSet();
        var newGroupIds = groups.Select(u => u.Id).ToHashSet();
        
        // groups to add: those in `groups` but not in the dossier
        var groupsToAdd = groups.Where(u => !currentGroupIds.Contains(u.Id)).ToList();
        // Groups that are currently assigned but absent from the new list get removed.
        var groupsToRemove = dossier.Groups.Where(u => !newGroupIds.Contains(u.Id)).ToList();

        if (groupsToAdd.Count > 0)
        {
            foreach (var user in groupsToAdd)
            {
                dossier.Groups.Add(user);
            }
        }
        
        if (groupsToRemove.Count > 0)
        {
            foreach (var user in groupsToRemove)
            {
                dossier.Groups.Remove(user);
            }
        }
        await dossierDbContext.SaveChangesAsync();

        var usersAssigned = groupsToAdd.Select(x => x.ExternalId).ToList();
        var usersRemoved = groupsToRemove.Select(x => x.ExternalId).ToList();
        
        return (usersAssigned, usersRemoved);
    }
    
    /// <summary>
    /// This removes the user from every dossier in every tenant, matching on the user's external
    /// id.
    /// </summary>
    public async Task ClearAssignedDossiersAsync(Guid userId)
    {
        var dossiersWithUser = await dossierDbContext.Dossiers
            .Include(d => d.AssignedUsers)
            .Where(d => d.AssignedUsers.Any(u => u.ExternalId == userId))
            .ToListAsync();

        foreach (var dossier in dossiersWithUser)
        {
            // The matching user is taken from the tracked collection, so the join row is deleted
            // when SaveChangesAsync runs.
            var user = dossier.AssignedUsers.FirstOrDefault(u => u.ExternalId == userId);
            if (user != null)
            {
                dossier.AssignedUsers.Remove(user);
            }
        }

        await dossierDbContext.SaveChangesAsync();
    }


    /// <summary>
    /// The same call both marks and unmarks a dossier. It looks up only dossiers that are not
    /// removed, though, so a dossier that is already removed cannot be found through this method.
    /// </summary>
    public async Task MarkAsRemoved(Guid externalTenantId, int dossierId, bool isRemovedStatus)
    {
        var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ?? throw new DBConcurrencyException($"Dossier with ID {dossierId} does not exist.");
        dossier.IsRemoved = isRemovedStatus;
        await dossierDbContext.SaveChangesAsync();
    }


    public async Task DeleteDocumentsByDossierId(int dossierId)
    {
        // The query runs when RemoveRange enumerates it. Each document is loaded and tracked, then
        // deleted on save.
        var documents = dossierDbContext.Documents.Where(d => d.DossierId == dossierId);
        dossierDbContext.Documents.RemoveRange(documents);
        await dossierDbContext.SaveChangesAsync();
    }

    public async Task UpdateComparedState(Dossier dossier)
    {
        // Update attaches the whole graph as modified, so every scalar property of the given
        // dossier is written, not only the compared flag.
        dossierDbContext.Dossiers.Update(dossier);
        await dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// If the dossier is not found, or belongs to another tenant, this returns false instead of
    /// throwing. Removed dossiers are still included.
    /// </summary>
    public async Task<bool> GetDossierComparedState(Guid externalTenantId, int dossierId)
    {
        return await dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .Where(d => d.Id == dossierId)
            .Select(d => d.AllDocumentsCompared)
            .FirstOrDefaultAsync();
    }

    public async Task<IReadOnlyCollection<Dossier>> GetAllFilteredDossiersAsync(Guid externalTenantId, string? searchTerm = null, List<Guid>? statusIds = null, List<DeadlineStatus>? selectedDeadlines = null, int? pageNumber = null, int? pageSize = null)
    {
        // Start with the base query with necessary includes
        var query = dossierDbContext.Dossiers
            .Include(d => d.Tenant)
            .Include(d => d.CreatedByUser)
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .Where(d => !d.IsRemoved)
            .OrderByDescending(d => d.Id)
            .AsQueryable();

        // The search term and each column are lower-cased on both sides, so matching ignores case.
        // CaseId and ApplicantName may be null and are checked before lower-casing. Name is
        // treated as non-null.
        var searchTermLower = searchTerm?.ToLower();

        // Apply search filter
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            query = query.Where(d =>
                (d.CaseId != null && d.CaseId.ToLower().Contains(searchTermLower!)) ||
                d.Name.ToLower().Contains(searchTermLower!) ||
                (d.ApplicantName != null && d.ApplicantName.ToLower().Contains(searchTermLower!)));
        }

        // Apply status filter
        if (statusIds is { Count: > 0 })
        {
            query = query.Where(d => statusIds.Contains(d.UserStatusKey));
        }

        // Apply deadline filter, with the buckets CountAllFilteredDossiersAsync counts
        var today = DateOnly.FromDateTime(DateTime.Now);
        query = query.WhereDeadlineMatches(selectedDeadlines, today, AddWorkDays(today, DossierRepositoryExtensions.NearExpiryWorkDays));

        // Apply pagination if requested
        if (pageNumber.HasValue && pageSize.HasValue)
        {
            // Pages are 0-based, as the portal and the users' query count them, and the rows are
            // already sorted by descending Id, so the page boundaries stay stable. For example,
            // pageNumber 2 with pageSize 20 skips 40 rows and takes 20. Paging applies only when
            // both values are given; if either is null, every matching row comes back.
            query = query.Skip(pageNumber.Value * pageSize.Value).Take(pageSize.Value);
        }

        var dossiers = await query.ToListAsync();
        await PopulateStatusHistoryAsync(dossiers, false);
        
        return dossiers;
    }
}
