/*
 * Declares the persistence contract for Dossier entities. It covers listing, filtering, paging and
 * counting dossiers, single-field updates, user and group assignment, removal marking, order
 * indices, inventory column configuration and a per-dossier move lock. Many methods take an
 * externalTenantId beside the dossier id. Others, such as GetByDossierId, DeleteDossierAsync, the
 * order-index methods and the lock methods, take the dossier id alone.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Enums; 
using System.Threading.Tasks; 
using System.Collections.Generic;   
using System;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDossierRepository
{
    Task DeleteDossierAsync(int id);
    /// <summary>
    /// Parameterless, so whatever changes it persists are not passed in.
    /// </summary>
    Task UpdateDossier();

    Task<IReadOnlyCollection<Dossier>> GetAllDossiersAsync(Guid externalTenantId);

    /// <summary>
    /// Search, filter and paging arguments are all nullable and default to null.
    /// </summary>
    Task<IReadOnlyCollection<Dossier>> GetAllFilteredDossiersAsync(
        Guid externalTenantId,
        string? searchTerm = null,
        List<Guid>? statusIds = null,
        List<DeadlineStatus>? selectedDeadlines = null,
        int? pageNumber = null,
        int? pageSize = null);

    /// <summary>
    /// Adds a user id, group ids, a date range and a removed-dossier flag to the usual filters. It
    /// returns one page of throughput details with the total count.
    /// </summary>
    Task<(IReadOnlyCollection<DossierThroughputDetails> Dossiers, int TotalCount)>
        GetFilteredDossierThroughputDetailsAsync(
            Guid externalTenantId,
            Guid? externalUserId,
            IReadOnlyCollection<Guid> groupExternalIds,
            string searchTerm,
            List<Guid> statusIds,
            List<DeadlineStatus> selectedDeadlines,
            DateOnly? startDate,
            DateOnly? endDate,
            bool includeRemovedDossiers,
            int? pageNumber,
            int? pageSize);

    Task<IReadOnlyCollection<Dossier>> GetDossiersToDeleteToday();

    Task<bool> DossierExistsAsync(Guid externalTenantId, int dossierId);

    Task<Dossier> GetDossierByIdAsync(Guid externalTenantId, int dossierId);

    Task<Dossier> GetDossierForStatusUpdateAsync(Guid externalTenantId, int dossierId);

    Task<Dossier> GetDossierByCaseId(Guid externalTenantId, string caseId);

    Task<User> GetDossierOwnerExternalIdById(int createdByUserId);

    Task<bool> GetDossierComparedState(Guid externalTenantId, int dossierId);

    Task<int> CreateDossierAsync(Dossier dossier);

    Task UpdateDossierNameAsync(Guid externalTenantId, int dossierId, string dossierName);

    Task UpdateDossierProgressAsync(Guid externalTenantId, int dossierId, double progressPercentage);

    Task UpdateApplicantNameAsync(Guid externalTenantId, int dossierId, string applicantName);

    Task UpdateDeadlineAsync(Guid externalTenantId, int dossierId, DateOnly deadline);

    Task UpdateUserStatusAsync(Guid externalTenantId, int dossierId, Guid userStatusKey, DateOnly? userStatusEndDate);
    /// <summary>
    /// Returns the external ids of the users newly linked and of the users unlinked; users already
    /// linked are not added twice.
    /// </summary>
    Task<(List<Guid> Added, List<Guid> Removed)> AssignToDossier(Guid externalTenantid, List<User> users, int dossierId);
    /// <summary>
    /// Unlike the result of AssignToDossier, both returned lists here are nullable.
    /// </summary>
    Task<(List<Guid>? GroupsAssigned, List<Guid>? GroupsRemoved)> AssignGroupsToDossier(Guid externalTenantid, List<Group> groups, int dossierId);
    Task ClearAssignedDossiersAsync(Guid userId);
    /// <summary>
    /// The removed state is passed as a bool, not fixed by the method.
    /// </summary>
    Task MarkAsRemoved(Guid externalTenantId, int dossierId, bool isRemovedStatus);

    Task DeleteDocumentsByDossierId(int dossierId);

    Task UpdateComparedState(Dossier dossier);
    /// <summary>
    /// Both order-index calls take only a dossier id, not a tenant id.
    /// </summary>
    Task<int> GetNextOrderIndexAsync(int dossierId);
    Task SetOrderIndexAsync(int dossierId, int orderIndex);
    Task<bool> GetDossierRehashedState(int dossierId);
    Task UpdateReHashedState(Guid externalTenantId, int dossierId, bool isHashed);

    /// <summary>
    /// Takes the search and filter arguments of GetAllFilteredDossiersAsync without paging, so the
    /// count can go with a page from that query.
    /// </summary>
    Task<int> CountAllFilteredDossiersAsync(
        Guid externalTenantId,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines);

    Task<IReadOnlyCollection<Dossier>> GetDossiersAsync(Guid externalTenantId, string? searchTerm, List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines, int? pageNumber, int? pageSize);

    /// <summary>
    /// Counts with the same filters as GetDossiersAsync, minus paging.
    /// </summary>
    Task<int> GetTotalDossierCountAsync(Guid externalTenantId, string? searchTerm, List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines);

    /// <summary>
    /// This GetAllDossiersAsync overload puts pageSize before pageNumber, the reverse of
    /// GetFilteredDossierThroughputDetailsAsync, so positional callers must follow this order. The
    /// cancellation token defaults to none.
    /// </summary>
    Task<(IReadOnlyCollection<DossierThroughputDetails> items, int totalCount)> GetAllDossiersAsync(Guid externalTenantId,
        Guid? externalUserId, IReadOnlyCollection<Guid>? groupExternalIds, string? searchTerm, List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines, DateOnly? startDate, DateOnly? endDate, bool includeRemovedDossiers,
        int? pageSize, int? pageNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Column definitions are saved as a read-only list but read back as a dictionary keyed by
    /// string.
    /// </summary>
    Task SaveInventoryConfigAsync(int dossierId, IReadOnlyList<InventoryListColumnDefDto> columnDefs);
    Task<Dictionary<string, InventoryListColumnDefDto>> GetInventoryConfigAsync(int dossierId);
    Task<int> CountNumberOfDossiersForUserStatus(Guid userStatusKey);
    Task<Dossier> GetByDossierId(int dossierId);

    /// <summary>
    /// Returns a bool that the caller must check. ReleaseMoveLockAsync takes the same dossier id.
    /// </summary>
    Task<bool> TryAcquireMoveLockAsync(int dossierId); // for batch move, for å hindre parellelle operasjoner
    Task ReleaseMoveLockAsync(int dossierId);
}
