/*
 * Keeps a time-ordered status history on each dossier and derives a throughput summary from it.
 * Each entry is a period with a status key, a text snapshot, a UTC start and an optional end.
 * ApplyStatusChangeAsync and ApplyRemovedStatusAsync close the open period and append entries
 * through AddStatusHistoryAsync, which reaches both the repository and the dossier's collection.
 * Both then call the repository update. CreateSummary measures from the earliest start to the
 * latest entry's start when that entry marks completion or removal. Every timestamp passes through
 * NormalizeUtc first.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Settings.Contracts.V1.Constants;

namespace Brateria.Dossiers.V1.Dossier.Services;

[ScopedLifetime]
internal sealed class DossierThroughputService : IDossierThroughputService
{
	/// <summary>
	/// Snapshot text that marks a removal entry. ApplyRemovedStatusAsync and IsStoppedStatus
	/// recognise removal by comparing against it.
	/// </summary>
	private const string RemovedStatusSnapshot = "Verwijderd";

	private readonly IDossierStatusHistoryRepository _dossierStatusHistoryRepository;

	public DossierThroughputService(IDossierStatusHistoryRepository dossierStatusHistoryRepository)
	{
		_dossierStatusHistoryRepository = dossierStatusHistoryRepository;
	}

	public Task AddInitialStatusHistoryAsync(Domain.Entities.Dossier dossier, string statusValueSnapshot)
	{
		// Only seeds an empty history, and the entry goes into the collection alone, with no
		// repository call here.
		if (dossier.StatusHistory.Count > 0)
		{
			return Task.CompletedTask;
		}

		dossier.StatusHistory.Add(new DossierStatusHistory
		{
			Id = Guid.NewGuid(),
			DossierId = dossier.Id,
			DossierStatusKey = dossier.UserStatusKey,
			StatusValueSnapshot = statusValueSnapshot,
			StartDateUtc = NormalizeUtc(dossier.CreatedAt),
			CreatedByUserId = dossier.CreatedByUserId
		});

		return Task.CompletedTask;
	}

	public async Task ApplyStatusChangeAsync(Domain.Entities.Dossier dossier, Guid newStatusKey, string oldStatusValueSnapshot, string newStatusValueSnapshot, int createdByUserId, DateTime changedAtUtc, string comment)
	{
		// An unchanged status adds no history. This method never changes dossier.UserStatusKey
		// itself.
		if (dossier.UserStatusKey == newStatusKey)
		{
			return;
		}

		var changedAt = NormalizeUtc(changedAtUtc);
		var history = dossier.StatusHistory.OrderBy(h => h.StartDateUtc).ToList();
		var openHistory = history.LastOrDefault(h => !h.EndDateUtc.HasValue);

		// With no history at all, the old status is backfilled as a closed period from creation to
		// the change. If history exists but nothing is open, no earlier period is closed.
		if (openHistory is null && history.Count == 0)
		{
			await AddStatusHistoryAsync(dossier, new DossierStatusHistory
			{
				Id = Guid.NewGuid(),
				DossierId = dossier.Id,
				DossierStatusKey = dossier.UserStatusKey,
				StatusValueSnapshot = oldStatusValueSnapshot,
				StartDateUtc = NormalizeUtc(dossier.CreatedAt),
				EndDateUtc = changedAt,
				CreatedByUserId = dossier.CreatedByUserId
			});
		}
		else if (openHistory is not null)
		{
			openHistory.EndDateUtc = changedAt;
		}

		// A change to the completed status is recorded as a zero-length closed entry, so no period
		// stays open after completion.
		await AddStatusHistoryAsync(dossier, new DossierStatusHistory
		{
			Id = Guid.NewGuid(),
			DossierId = dossier.Id,
			DossierStatusKey = newStatusKey,
			StatusValueSnapshot = newStatusValueSnapshot,
			StartDateUtc = changedAt,
			EndDateUtc = newStatusKey == SystemSettingsConstants.DossierUserStatusCompleted ? changedAt : null,
			CreatedByUserId = createdByUserId,
			Comment = comment
		});

		await _dossierStatusHistoryRepository.UpdateDossierStatusHistory();
	}

	public async Task ApplyRemovedStatusAsync(Domain.Entities.Dossier dossier, string currentStatusValueSnapshot, int createdByUserId, DateTime removedAtUtc)
	{
		var removedAt = NormalizeUtc(removedAtUtc);
		var history = dossier.StatusHistory
			.OrderBy(h => h.StartDateUtc)
			.ToList();

		// Once the latest entry by start is the removal marker, repeat calls do nothing.
		if (history.LastOrDefault()?.StatusValueSnapshot == RemovedStatusSnapshot)
		{
			return;
		}

		var openHistory = history.LastOrDefault(h => !h.EndDateUtc.HasValue);
		var currentStatusHasHistory = history.Any(h => h.DossierStatusKey == dossier.UserStatusKey);

		// If the current status was never recorded, a closed period for it is backfilled, ending
		// at removal. openHistory was captured before this, so the new entry is not closed again
		// below.
		if (!currentStatusHasHistory)
		{
			await AddStatusHistoryAsync(dossier, new DossierStatusHistory
			{
				Id = Guid.NewGuid(),
				DossierId = dossier.Id,
				DossierStatusKey = dossier.UserStatusKey,
				StatusValueSnapshot = currentStatusValueSnapshot,
				StartDateUtc = GetMissingCurrentStatusStart(dossier, history, openHistory, removedAt),
				EndDateUtc = removedAt,
				CreatedByUserId = dossier.CreatedByUserId
			});
		}

		if (openHistory is not null)
		{
			openHistory.EndDateUtc = removedAt;
		}

		// The marker keeps the current status key, uses the removal snapshot, and both starts and
		// ends at removedAt.
		await AddStatusHistoryAsync(dossier, new DossierStatusHistory
		{
			Id = Guid.NewGuid(),
			DossierId = dossier.Id,
			DossierStatusKey = dossier.UserStatusKey,
			StatusValueSnapshot = RemovedStatusSnapshot,
			StartDateUtc = removedAt,
			EndDateUtc = removedAt,
			CreatedByUserId = createdByUserId
		});

		await _dossierStatusHistoryRepository.UpdateDossierStatusHistory();
	}

	/// <summary>
	/// Start of a backfilled current-status period: the creation time when there is no history,
	/// removedAt (zero length) while a period is open, and otherwise the last entry's end, or its
	/// start if it has no end. That value is capped at removedAt: a last end of 10:00 with removal
	/// at 12:00 gives 10:00, and a last end of 13:00 gives 12:00.
	/// </summary>
	private static DateTime GetMissingCurrentStatusStart(Domain.Entities.Dossier dossier, List<DossierStatusHistory> history, DossierStatusHistory openHistory, DateTime removedAt)
	{
		if (history.Count == 0)
		{
			return NormalizeUtc(dossier.CreatedAt);
		}

		if (openHistory is not null)
		{
			return removedAt;
		}

		// history is non-empty here, so ^1 is the latest entry by start.
		var lastHistory = history[^1];
		var lastHistoryEnd = lastHistory.EndDateUtc ?? lastHistory.StartDateUtc;

		return lastHistoryEnd > removedAt ? removedAt : lastHistoryEnd;
	}

	public DossierThroughputSummary CreateSummary(Domain.Entities.Dossier dossier)
	{
		var history = dossier.StatusHistory.OrderBy(h => h.StartDateUtc).ToList();
		var lastComment = GetLatestHistoryComment(history);

		var first = history.FirstOrDefault();
		var current = history.LastOrDefault();
		// Stopped means the latest entry is completion or the removal marker, or the dossier is
		// flagged removed. The stop time is that entry's start.
		var stoppedAtUtc = current is not null && IsStoppedStatus(dossier, current)
			? (DateTime?)current.StartDateUtc
			: null;

		if (first is null)
		{
			return new DossierThroughputSummary(null, null, null, null, null);
		}

		if (stoppedAtUtc is null || stoppedAtUtc.Value < first.StartDateUtc)
		{
			return new DossierThroughputSummary(first.StartDateUtc, null, null, null, lastComment);
		}

		// Example: 30 hours from first start to stop gives 108000 seconds and ceiling(1.25) = 2
		// days. Any partial day counts as a whole one, and zero duration gives 0.
		var duration = stoppedAtUtc.Value - first.StartDateUtc;

		return new DossierThroughputSummary(
			first.StartDateUtc,
			stoppedAtUtc.Value,
			Convert.ToInt64(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero)),
			Convert.ToInt32(Math.Ceiling(duration.TotalDays)),
			lastComment);
	}

	private static bool IsStoppedStatus(Domain.Entities.Dossier dossier, DossierStatusHistory current)
	{
		return dossier.IsRemoved
			|| current.StatusValueSnapshot == RemovedStatusSnapshot
			|| current.DossierStatusKey == SystemSettingsConstants.DossierUserStatusCompleted;
	}

	/// <summary>
	/// Returns the comment of the latest-starting entry with non-blank text, or null if there is
	/// none.
	/// </summary>
	private static string? GetLatestHistoryComment(IEnumerable<DossierStatusHistory> history)
	{
		return history
			.Where(h => !string.IsNullOrWhiteSpace(h.Comment))
			.OrderByDescending(h => h.StartDateUtc)
			.Select(h => h.Comment)
			.FirstOrDefault();
	}

	private async Task AddStatusHistoryAsync(Domain.Entities.Dossier dossier, DossierStatusHistory history)
	{
		await _dossierStatusHistoryRepository.AddStatusHistoryAsync(history);

		// Avoids adding a second copy when the collection already contains this history.
		if (!dossier.StatusHistory.Contains(history))
		{
			dossier.StatusHistory.Add(history);
		}
	}

	/// <summary>
	/// Unspecified values are relabelled as UTC without shifting the clock time, while Local values
	/// are converted.
	/// </summary>
	private static DateTime NormalizeUtc(DateTime dateTime)
	{
		return dateTime.Kind switch
		{
			DateTimeKind.Utc => dateTime,
			DateTimeKind.Local => dateTime.ToUniversalTime(),
			_ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
		};
	}
}
