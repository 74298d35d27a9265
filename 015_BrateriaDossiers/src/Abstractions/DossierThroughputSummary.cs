/*
 * Immutable record holding an optional start and stop time, totals in seconds and days, and a
 * comment. The time and numeric fields are nullable, so a missing value stays null rather than
 * becoming zero.
 */
using System;

namespace Brateria.Dossiers.Abstractions;

public sealed record DossierThroughputSummary
{
	/// <summary>
	/// The constructor does no checks, so the fields are independent: nothing derives TotalDays
	/// from TotalSeconds, or either one from the two times.
	/// </summary>
	public DossierThroughputSummary(DateTime? StartedAtUtc, DateTime? StoppedAtUtc, long? TotalSeconds, int? TotalDays, string Comment)
	{
		this.StartedAtUtc = StartedAtUtc;
		this.StoppedAtUtc = StoppedAtUtc;
		this.TotalSeconds = TotalSeconds;
		this.TotalDays = TotalDays;
		this.Comment = Comment;
	}

	public DateTime? StartedAtUtc { get; init; }

	public DateTime? StoppedAtUtc { get; init; }

	public long? TotalSeconds { get; init; }

	public int? TotalDays { get; init; }

	public string Comment { get; init; }

	public void Deconstruct(out DateTime? StartedAtUtc, out DateTime? StoppedAtUtc, out long? TotalSeconds, out int? TotalDays, out string Comment)
	{
		StartedAtUtc = this.StartedAtUtc;
		StoppedAtUtc = this.StoppedAtUtc;
		TotalSeconds = this.TotalSeconds;
		TotalDays = this.TotalDays;
		Comment = this.Comment;
	}
}
