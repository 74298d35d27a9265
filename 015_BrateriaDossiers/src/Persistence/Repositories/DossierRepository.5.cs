/*
 * Reads dossiers for one tenant in two ways. The throughput query filters dossier stats in the
 * database, then joins status rows and metric snapshots in memory, applies a metric fallback, and
 * filters by start date. The single-dossier lookup loads related entities, may take the
 * last-updated message from a legacy metric, and refreshes the deadline-breached flag.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Persistence.Mappings;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository
{
	public async Task<IReadOnlyCollection<DossierThroughputDetails>> GetThroughputDossiersAsync(
		Guid externalTenantId,
		Guid? externalUserId,
		string? searchTerm,
		DateOnly today,
		List<DeadlineStatus>? selectedDeadlines,
		DateOnly nearExpiryThreshold,
		DateOnly? startDate,
		DateOnly? endDate,
		List<Guid>? statusIds)
	{
		var dossierByFiltering = _dossierDbContext.DossierStats
			.Where(d => d.Tenant.ExternalId == externalTenantId);

		if (externalUserId.HasValue)
		{
			// A user matches dossiers they created or removed.
			dossierByFiltering = dossierByFiltering.Where(d =>
				d.CreatedByUser.ExternalId == externalUserId.Value
				|| (d.RemovedByUser != null && d.RemovedByUser.ExternalId == externalUserId.Value));
		}

		if (!string.IsNullOrWhiteSpace(searchTerm))
		{
			bool isNumeric = int.TryParse(searchTerm, out int dossierId);
			// Besides the name match, a term that parses as a date also matches deadlines on that
			// date, and a whole-number term also matches the dossier id.
			DateOnly? dateOnly = ParseDate(searchTerm) is var localDate && localDate != null
				? DateOnly.FromDateTime(localDate.Value)
				: null;

			dossierByFiltering = dossierByFiltering.Where(d =>
				EF.Functions.Like(d.Name, $"%{searchTerm}%")
				|| d.Deadline == dateOnly
				|| (isNumeric && d.DossierId == dossierId));
		}

		if (selectedDeadlines?.Count > 0)
		{
			// The deadline buckets are: before today is Overdue, today through nearExpiryThreshold
			// inclusive is NearExpiry, and later is Active. For example, with today the 10th and a
			// threshold of the 17th, the 17th is NearExpiry and the 18th is Active. Dossiers
			// without a deadline are excluded once any bucket is selected.
			dossierByFiltering = dossierByFiltering.Where(d =>
				d.Deadline.HasValue &&
				(
					d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Overdue)
					|| (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry))
					|| (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.Active))
				));
		}

		// The query runs here, and everything after it works on the loaded list.
		var dossiers = await dossierByFiltering
			.AsNoTracking()
			.ToListAsync();

		var dossierIds = dossiers.Select(dossier => dossier.DossierId).ToList();
		var statusRowsByDossierId = await GetStatusRowsByDossierIdsAsync(dossierIds);
		var metricsByDossierId = await GetMetricSnapshotsByDossierIdsAsync(dossierIds);

		// A dossier missing from either lookup gets null. The fallback runs before the StartedAt
		// check, so only dossiers still lacking a start time after the fallback are dropped.
		var mapped = dossiers
			.Select(dossier => DossierMapping.ToThroughputDossierDetails(
				dossier,
				statusRowsByDossierId.TryGetValue(dossier.DossierId, out var statusRows) ? statusRows : null,
				metricsByDossierId.TryGetValue(dossier.DossierId, out var metrics) ? metrics : null))
			.Select(details => DossierThroughputMath.ApplyMetricFallback(details, DateTime.UtcNow))
			.Where(details => details.StartedAt.HasValue)
			.Where(details => ThroughputDateFilter.IsWithinFilterRange(details.StartedAt, startDate, endDate, statusIds))
			.ToList();

		return mapped;
	}

	public async Task<Dossier?> GetById(int dossierId, Guid externalTenantId)
	{
		var resultValue = await _dossierDbContext.Dossiers
			.Include(d => d.Type)
			.Include(d => d.Responsible)
			.Include(d => d.CreatedByUser)
			.Include(d => d.RemovedByUser)
			.Include(d => d.StatusHistories)
			.ThenInclude(sh => sh.Status)
			.Include(d => d.Archiver)
			.Where(d =>
				d.DossierId == dossierId &&
				d.Tenant.ExternalId == externalTenantId)
			.FirstOrDefaultAsync();

		// Only migrated dossier types with a legacy config id consult the metric.
		if (resultValue is { DossierType.IsMigrated: true }
			&& resultValue.LegacyConfigId.HasValue)
		{
			var metricResult = await GetMetricFromDossier(resultValue.LegacyConfigId.Value);

			if (metricResult is not null && metricResult.Value?.DossierLastUpdatedByMessage is not null)
			{
				resultValue.DossierLastUpdatedByMessage =
					metricResult.Value.DossierLastUpdatedByMessage;
			}
		}

		// This runs after the message override, and a missing dossier is returned as null.
		resultValue?.RecomputeDeadlineBreached();

		return resultValue;
	}
}
