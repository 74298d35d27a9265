/*
 * Dossier data access over an EF Core context: batch-loading status history, reading and writing
 * an order counter and a rehash flag, counting a tenant's dossiers by status, deadline and
 * free-text search, storing an ordered inventory column list, and taking or releasing a move lock.
 * GetNextOrderIndexAsync reads the Count value that SetOrderIndexAsync writes. Inventory columns
 * are saved with their list position as SortOrder and read back keyed by spreadsheet-style letters
 * in that order.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Persistence.Extensions;
using System.Data;
using System.Globalization;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
	/// <summary>
	/// Dossiers are de-duplicated by Id, and one query fetches history for all of them, ordered by
	/// StartDateUtc so every list is in ascending start order. A dossier with no history rows gets
	/// an empty list, never null.
	/// </summary>
	private async Task PopulateStatusHistoryAsync(IEnumerable<Domain.Entities.Dossier> dossiers, bool asNoTracking = false)
	{
		var dossierList = dossiers
			.GroupBy(dossier => dossier.Id)
			.Select(group => group.First())
			.ToList();

		if (dossierList.Count == 0)
			return;

		var dossierIds = dossierList
			.Select(dossier => dossier.Id)
			.ToList();

		var historyQuery = _dossierDbContext.DossierStatusHistory
			.Where(history => dossierIds.Contains(history.DossierId))
			.OrderBy(history => history.StartDateUtc);

		// With asNoTracking the rows are read-only for the context; by default they are tracked,
		// so later changes to them are saved by SaveChangesAsync.
		var histories = asNoTracking
			? await historyQuery.AsNoTracking().ToListAsync()
			: await historyQuery.ToListAsync();

		var historyByDossierId = histories
			.GroupBy(history => history.DossierId)
			.ToDictionary(group => group.Key, group => (ICollection<DossierStatusHistory>)group.ToList());

		foreach (var dossier in dossierList)
			dossier.StatusHistory = historyByDossierId.GetValueOrDefault(dossier.Id) ?? new List<DossierStatusHistory>();
	}

	private static DateTime? ParseDate(string maybeDate)
	{
		// The date is compared with creation times stored in UTC, so it is taken as a UTC date.
		if (DateTime.TryParse(maybeDate, out var parsed))
			return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);

		return null;
	}

	public async Task<int> GetNextOrderIndexAsync(int dossierId)
	{
		// The cast to int? lets MaxAsync return null when no row matches, instead of throwing on
		// an empty sequence.
		var maxSortOrder = await _dossierDbContext.Dossiers
			.AsNoTracking()
			.Where(df => df.Id == dossierId)
			.MaxAsync(df => (int?)df.Count);

		// The next number is the index last stored by SetOrderIndexAsync plus one: a stored 5
		// gives 6, and an unknown dossier gives 1.
		return (maxSortOrder ?? 0) + 1;
	}

	public async Task SetOrderIndexAsync(int dossierId, int orderIndex)
	{
		// A missing dossier throws rather than returning. The loaded entity is tracked, so
		// assigning Count and saving writes the new value.
		var dossier = await _dossierDbContext.Dossiers
						  .Where(d => d.Id == dossierId)
						  .FirstOrDefaultAsync()
					  ?? throw new DBConcurrencyException($"Dossier with ID {dossierId} does not exist.");

		dossier.Count = orderIndex;
		await _dossierDbContext.SaveChangesAsync();
	}

	public async Task<bool> GetDossierRehashedState(int dossierId)
	{
		// When no dossier has this id, FirstOrDefaultAsync yields false.
		return await _dossierDbContext.Dossiers
			.Include(d => d.Tenant)
			.Where(d => d.Id == dossierId)
			.Select(d => d.DossierReHashed)
			.FirstOrDefaultAsync();
	}

	public async Task UpdateReHashedState(Guid externalTenantId, int dossierId, bool isHashed)
	{
		// The dossier is looked up through GetDossierByIdAsync with the external tenant id, and a
		// null result throws.
		var dossier = await GetDossierByIdAsync(externalTenantId, dossierId) ??
		              throw new DBConcurrencyException($"Dossier with ID {dossierId} does not exist.");

		dossier.DossierReHashed = isHashed;
		await _dossierDbContext.SaveChangesAsync();
	}

	public async Task<int> CountAllFilteredDossiersAsync(
		Guid                        externalTenantId,
		string                      searchTerm,
		List<Guid>               statusIds,
		List<DeadlineStatus> selectedDeadlines)
	{
		// Today comes from the local clock. The near-expiry threshold is today plus
		// NearExpiryWorkDays work days, and both values feed the deadline filter.
		var today              = DateOnly.FromDateTime(DateTime.Now);
		var nearExpiryThreshold = AddWorkDays(today, DossierRepositoryExtensions.NearExpiryWorkDays);

		var query = _dossierDbContext.Dossiers
			.Where(d => d.Tenant.ExternalId == externalTenantId)
			.WhereDossierStatusMatches(statusIds)
			.WhereDeadlineMatches(selectedDeadlines, today, nearExpiryThreshold);

		// A blank or whitespace-only search counts the status- and deadline-filtered set with no
		// text matching.
		if (string.IsNullOrWhiteSpace(searchTerm))
			return await query.CountAsync();

		// The "TRS-" prefix is stripped, so "TRS-42" searches for "42", which can then match
		// dossier Id 42 below.
		var searchWithoutPrefix = searchTerm.StartsWith("TRS-") ? searchTerm[4..] : searchTerm;

		DateOnly? dateOnly = null;
		DateTime? dateTime = null;

		// The term is parsed with the current culture. When it parses, the range covers that whole
		// calendar day, from 00:00:00 to 23:59:59.9999999, marked as UTC. Otherwise both bounds
		// stay null and the date branch matches no row.
		if (DateTime.TryParse(searchWithoutPrefix, CultureInfo.CurrentCulture, DateTimeStyles.None, out _))
		{
			dateTime = DateTime.Parse(searchWithoutPrefix, CultureInfo.CurrentCulture);

			// Convert to DateOnly for comparison
			dateOnly = DateOnly.FromDateTime(dateTime.Value);
		}

		var startDate = dateOnly;

		var endDate = dateOnly;

		var startDateTime = startDate is not null ? DateTime.SpecifyKind(startDate.Value.ToDateTime(TimeOnly.MinValue), DateTimeKind.Utc) : (DateTime?)null;

		var endDateTime = endDate is not null ? DateTime.SpecifyKind(endDate.Value.ToDateTime(TimeOnly.MaxValue), DateTimeKind.Utc) : (DateTime?)null;

		var isNumeric = int.TryParse(searchWithoutPrefix, out var dossierId);

		// A dossier is counted if any one of these holds: its Name or ApplicantName contains the
		// term, it was created on the parsed day, or the term is an integer equal to its Id.
		return await _dossierDbContext.Dossiers
			.Where(d => d.Tenant.ExternalId == externalTenantId)
			.WhereDossierStatusMatches(statusIds)
			.WhereDeadlineMatches(selectedDeadlines, today, nearExpiryThreshold)
			.Where(d => (d.Name != null && EF.Functions.Like(d.Name, $"%{searchWithoutPrefix}%")) ||
			            (d.ApplicantName != null && EF.Functions.Like(d.ApplicantName, $"%{searchWithoutPrefix}%")) ||
			            (d.CreatedAt >= startDateTime &&
			             d.CreatedAt <= endDateTime) // Directly comparing DateTime — no SQL conversion needed
			            || (isNumeric && d.Id == dossierId))
			.CountAsync();
	}

	/// <summary>
	/// This is base-26 without a zero digit, which is why the number is decremented before each
	/// modulo. For 28: 27 % 26 = 1 gives B, 27 / 26 = 1; then 0 % 26 = 0 gives A, so the result is
	/// "AB". For 26 the result is "Z".
	/// </summary>
	static string GenerateExcelColumnName(int columnNumber)
	{
		if (columnNumber <= 0)
			throw new ArgumentException("Column number must be positive.", nameof(columnNumber));

		var columnName = string.Empty;

		while (columnNumber > 0)
		{
			columnNumber--; // Adjust for 0-based index
			var modulo = columnNumber % 26;
			var letter = (char)('A' + modulo);

			columnName = letter + columnName;
			columnNumber /= 26;
		}

		return columnName;
	}

	/// <summary>
	/// If the dossier has no config yet, a new parent is created. Any existing items are removed
	/// and replaced by the given definitions, with SortOrder set to their list position. A single
	/// SaveChangesAsync commits the parent, the removals and the additions together.
	/// </summary>
	public async Task SaveInventoryConfigAsync(int dossierId, IReadOnlyList<InventoryListColumnDefDto> columnDefs)
	{
		var cfg = await _dossierDbContext.InventoryListConfigs
			.Include(c => c.Items)
			.SingleOrDefaultAsync(c => c.DossierId == dossierId);

		if (cfg == null)
		{
			// create new parent
			cfg = new Domain.Entities.Inventory { DossierId = dossierId };
			_dossierDbContext.InventoryListConfigs.Add(cfg);
		}

		// wipe old children
		_dossierDbContext.InventoryListConfigItems.RemoveRange(cfg.Items);

		// append the new ones in order
		for (var i = 0; i < columnDefs.Count; i++)
		{
			var def = columnDefs[i];
			cfg.Items.Add(new InventoryListConfigItem
			{
				FieldKey   = def.PropertyName,
				HeaderName = def.HeaderName,
				SortOrder  = i
			});
		}

		await _dossierDbContext.SaveChangesAsync();
	}

	public async Task<Dictionary<string, InventoryListColumnDefDto>?> GetInventoryConfigAsync(int dossierId)
	{
		var cfg = await _dossierDbContext.InventoryListConfigs
			.Include(c => c.Items)
			.SingleOrDefaultAsync(c => c.DossierId == dossierId);

		// A missing config and a config with no items both return null, not an empty dictionary.
		if (cfg == null || cfg.Items.Count == 0)
			return null;

		// 1) read persisted items, sort by SortOrder
		var ordered = cfg.Items
			.OrderBy(i => i.SortOrder)
			.ToList();

		// 2) build letter→def mapping in that order
		var result = new Dictionary<string, InventoryListColumnDefDto>();
		for (var idx = 0; idx < ordered.Count; idx++)
		{
			var item   = ordered[idx];
			// Letters come from the position after sorting, not from the stored SortOrder. Gaps
			// such as 0, 2, 5 still give A, B, C.
			var letter = GenerateExcelColumnName(idx + 1);

			result[letter] = new InventoryListColumnDefDto
			{
				PropertyName = item.FieldKey,
				HeaderName   = item.HeaderName
			};
		}

		return result;
	}

	public async Task<int> CountNumberOfDossiersForUserStatus(Guid userStatuskey)
	{
		// The count uses the user status key alone, with no tenant filter.
		return await _dossierDbContext.Dossiers.Where(d => d.UserStatusKey == userStatuskey)
			.CountAsync();
	}


	public async Task<Domain.Entities.Dossier> GetByDossierId(int dossierId)
	{
		// FirstAsync throws when no dossier has this id. The status history is then loaded as
		// tracked entities.
		var dossier = await _dossierDbContext.Dossiers
			.Include(d => d.Tenant)
			.FirstAsync(d => d.Id == dossierId);

		await PopulateStatusHistoryAsync([dossier]);
		return dossier;
	}

	public async Task<bool> TryAcquireMoveLockAsync(int dossierId)
	{
		// The update runs in the database as one conditional statement. The row changes only if it
		// is not already locked, so 0 affected rows means the dossier is already locked or does
		// not exist.
		var rowsAffected = await _dossierDbContext.Dossiers
			.Where(d => d.Id == dossierId && !d.IsLockedForMove)
			.ExecuteUpdateAsync(s => s
				.SetProperty(d => d.IsLockedForMove, true));

		return rowsAffected > 0;
	}
	
	/// <summary>
	/// The lock is cleared unconditionally, whether or not it was set.
	/// </summary>
	public async Task ReleaseMoveLockAsync(int dossierId)
		=> await _dossierDbContext.Dossiers
			.Where(d => d.Id == dossierId)
			.ExecuteUpdateAsync(s => s
				.SetProperty(d => d.IsLockedForMove, false));
}
