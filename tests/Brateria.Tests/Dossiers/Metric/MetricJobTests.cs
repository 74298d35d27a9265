/*
 * Checks the daily metric command and the metric queries. `SetMetricCommand` stores per-day counts
 * for past days, `GetMetricQuery` reads stored rows for a date range given as dd-MM-yyyy, and
 * `GetCurrentMetricQuery` counts live including today. Dossier creation dates are moved back
 * through the repository first, so past days exist to count.
 */
using Brateria.Dossiers.Contracts.V1.Metrics.Command;
using Brateria.Dossiers.Contracts.V1.Metrics.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Tests.Dossiers.Document;

namespace Brateria.Tests.Dossiers.Metrics;

/// <summary>
/// Job R's metrics: the daily job's command stores yesterday's counts, the dossier page reads them
/// back and asks for today's counts.
/// </summary>
public sealed class MetricJobTests
{
    [Fact]
    public async Task The_daily_command_stores_yesterdays_counts_and_the_current_counts_include_today()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        await host.Use<IDossierRepository, bool>(async r =>
        {
            // The dossier is loaded and changed in the same scope, so `UpdateDossier` saves the
            // tracked change.
            var dossier = await r.GetByDossierId(dossierId);
            dossier.CreatedAt = DateTime.UtcNow.AddDays(-5);
            await r.UpdateDossier();
            return true;
        });
        // Two documents are uploaded three and two days ago, one of them in error, and one is
        // uploaded today. Only the first two fall before yesterday's end.
        await host.AddDocumentAsync(dossierId, "besluit.pdf", change: d => d.UploadedAt = DateTime.UtcNow.AddDays(-3));
        await host.AddDocumentAsync(dossierId, "mail.pdf", change: d =>
        {
            d.UploadedAt = DateTime.UtcNow.AddDays(-2);
            d.ErrorState = DocumentState.Error;
        });
        await host.AddDocumentAsync(dossierId, "vandaag.pdf");
        // Dates are passed as dd-MM-yyyy, the only format the last test shows is accepted.
        var yesterday = DateTime.UtcNow.AddDays(-1).ToString("dd-MM-yyyy");

        await host.Send(new SetMetricCommand());
        var stored = await host.Send(new GetMetricQuery { DossierId = dossierId, StartDate = yesterday, EndDate = yesterday });
        var current = await host.Send(new GetCurrentMetricQuery { DossierId = dossierId });

        var row = Assert.Single(stored);
        // Yesterday's row counts the two older documents: 2 in total, 1 anonymized and 1 in error.
        // Today's document is absent from it.
        Assert.Equal(2, row.Total);
        Assert.Equal(1, row.TotalAnonymized);
        Assert.Equal(1, row.TotalError);
        // The current counts include today's document: 3 in total, 2 of them anonymized.
        Assert.Equal(3, current.Total);
        Assert.Equal(2, current.TotalAnonymized);
    }

    [Fact]
    public async Task A_dossier_created_while_the_daily_command_did_not_run_gets_rows_for_its_days()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        await host.Use<IDossierRepository, bool>(async r =>
        {
            var dossier = await r.GetByDossierId(dossierId);
            // The dossier now dates from two days ago.
            dossier.CreatedAt = DateTime.UtcNow.AddDays(-2);
            await r.UpdateDossier();
            return true;
        });
        // The last run stored its rows four days ago.
        await host.Use<IDossierMetricRepository, bool>(async r =>
        {
            // A row is stored four days back as the last run, which lies before the dossier's
            // creation.
            await r.UpsertCurrentMetricByDossierId(dossierId, DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-4)));
            return true;
        });

        // The range runs from three days ago to yesterday, but the dossier only exists from two
        // days ago, so two rows are expected: one for two days ago and one for yesterday.
        await host.Send(new SetMetricCommand());
        var stored = await host.Send(new GetMetricQuery
        {
            DossierId = dossierId, StartDate = DateTime.UtcNow.AddDays(-3).ToString("dd-MM-yyyy"), EndDate = DateTime.UtcNow.AddDays(-1).ToString("dd-MM-yyyy")
        });

        Assert.Equal(2, stored.Count());
    }

    [Fact]
    public async Task A_start_date_in_another_format_is_refused()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;

        // A yyyy-MM-dd start date must throw `FormatException` rather than be read in another way.
        await Assert.ThrowsAsync<FormatException>(() =>
            host.Send(new GetMetricQuery { DossierId = dossierId, StartDate = DateTime.UtcNow.ToString("yyyy-MM-dd") }));
    }
}
