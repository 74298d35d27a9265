/*
 * Drives the dossier API end to end through the shared host fixture. Each test makes its own
 * dossier through CreateAsync with a random suffix in its name, so tests that share the fixture's
 * database find their own rows by name or id. Calls go through host.SendAsync when parsed JSON is
 * needed and through host.SendRawAsync when a status code is checked. Background jobs (message
 * polling, daily metrics, daily deletion, log composing) are resolved from host.Services and run
 * directly instead of waiting on a scheduler. Where a test needs a past date that the API refuses,
 * it rewrites the row with SQL through host.ExecuteAsync and then runs the job that reads it. The
 * Hangfire collection keeps these tests from running in parallel with other tests in that
 * collection.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.BackgroundJobs;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.DossierManager.BackgroundJobs;
using Brateria.DossierManager.Portal.Core.Serialization;
using PortalReportQuery = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsQuery;
using PortalReportResult = Brateria.DossierManager.Portal.Core.Dossiers.Dto.GetDossierThroughputDetailsResult;

namespace Brateria.Tests.Api.DossierLifecycle;

/// <summary>
/// Jobs B–E, R, T and U through the API behind its licence check: dossiers made, edited, assigned
/// and removed as the portal does, the external create, the notification an assignment gives, the
/// functional log read back from the Seq stand-in, the metrics, what's new and the manual.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class DossierLifecycleApiTests(DossierLifecycleApiHost host) : IClassFixture<DossierLifecycleApiHost>
{
    [Fact]
    public async Task A_dossier_is_made_listed_and_edited_and_an_empty_name_or_a_past_deadline_is_refused()
    {
        var admin = host.Administrator;
        // An empty name is sent to the dossiermanager create route with a valid one-month
        // deadline, so the 400 can only come from the name.
        var refusedName = await host.SendRawAsync(admin, HttpMethod.Post, "api/dossiermanager/v1/dossier", Create("", DateTime.Today.AddMonths(1)));
        Assert.Equal(HttpStatusCode.BadRequest, refusedName.StatusCode);
        // The past deadline goes to the dossiers create route, not the dossiermanager one, with
        // the external workflow, project and account fields this body carries instead of the body
        // built by Create.
        var refusedDeadline = await host.SendRawAsync(admin, HttpMethod.Post, "api/dossiers/v1/dossier", new
        {
            dossier = new { dossierName = "Verleden", applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(DateTime.Today.AddDays(-1)), externalWorkflowId = 2, projectId = 1, accountId = 3 }
        });
        Assert.Equal(HttpStatusCode.BadRequest, refusedDeadline.StatusCode);

        // The Guid "N" format has no hyphens, so [..6] gives six hex characters, which keeps this
        // name apart from other tests' dossiers in the same database.
        var dossierId = await CreateAsync("Wegen " + Guid.NewGuid().ToString("N")[..6]);
        // Each field has its own PATCH route, and these responses are not inspected here; the
        // GetById read below shows whether each edit took.
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/Name", new { dossier = new { dossierId, dossierName = "Bruggen" } });
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/ApplicantName", new { dossier = new { dossierId, applicantName = "Klaas" } });
        var deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(5));
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/Deadline", new { dossier = new { dossierId, deadline } });
        // A deadline three days back is refused on edit as on create; the later check for the
        // five-month deadline shows that the refused edit left the stored value alone.
        var pastDeadline = await host.SendRawAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/Deadline", new { dossier = new { dossierId, deadline = DateOnly.FromDateTime(DateTime.Today.AddDays(-3)) } });
        Assert.Equal(HttpStatusCode.BadRequest, pastDeadline.StatusCode);

        var dossier = await host.SendAsync(admin, HttpMethod.Get, $"api/dossiers/v1/dossier/GetById?dossierId={dossierId}");
        // The names are matched with their JSON quotes in the raw response text, so the check does
        // not depend on the response's property layout.
        Assert.Contains("\"Bruggen\"", dossier.ToString());
        Assert.Contains("\"Klaas\"", dossier.ToString());
        // System.Text.Json writes a DateOnly as yyyy-MM-dd, so the deadline is formatted the same
        // way with the invariant culture before it is searched for.
        Assert.Contains(deadline.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), dossier.ToString());
        // One page of 100 is read; the check only needs the renamed dossier to be on that page.
        var list = await host.SendAsync(admin, HttpMethod.Get, "api/dossiers/v1/dossier/GetAll?pageNumber=0&pageSize=100");
        Assert.Contains("\"Bruggen\"", list.ToString());
    }

    [Fact]
    public async Task An_external_system_makes_a_dossier_with_the_api_key_and_the_user_fields()
    {
        // The case id is unique per run, so finding it in GetById shows that this request's
        // dossier was stored with it.
        var caseId = "ZAAK-" + Guid.NewGuid().ToString("N")[..8];
        // The EXTSYS_ fields carry the administrator's user name, the seeded tenant, the virtual
        // tenant and an empty group list; the same body is sent twice, first with a wrong key.
        var body = new
        {
            dossier = new
            {
                dossierName = "Extern " + caseId, applicantName = "Systeem", deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(2)),
                workflowId = host.WorkflowId, caseId, EXTSYS_username = host.Administrator.UserName, EXTSYS_idPTenantId = host.SeededTenantId,
                EXTSYS_virtualTenantId = host.VirtualTenantId, EXTSYS_groups = Array.Empty<string>()
            }
        };
        // The request goes straight through host.Client rather than the host's per-user send
        // helpers, so the X-API-key header is what the route judges; a wrong key must give 401.
        var refused = new HttpRequestMessage(HttpMethod.Post, "api/dossiermanager/v1/dossier/external") { Content = JsonContent.Create(body) };
        refused.Headers.Add("X-API-key", "not-the-key");
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.SendAsync(refused)).StatusCode);

        var request = new HttpRequestMessage(HttpMethod.Post, "api/dossiermanager/v1/dossier/external") { Content = JsonContent.Create(body) };
        // The right key is read from the host's configuration under ApiKey.
        request.Headers.Add("X-API-key", host.Configuration["ApiKey"]);
        var response = await host.Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // The response text is the assertion message, so a failed create shows the server's
        // reason.
        Assert.True(response.IsSuccessStatusCode, text);
        // The id is parsed from the raw text because this request bypassed SendAsync's JSON
        // handling.
        var dossierId = JsonDocument.Parse(text).RootElement.GetProperty("dossierId").GetInt32();

        var dossier = await host.SendAsync(host.Administrator, HttpMethod.Get, $"api/dossiers/v1/dossier/GetById?dossierId={dossierId}");
        Assert.Contains(caseId, dossier.ToString());
    }

    [Fact]
    public async Task Assigning_a_user_gives_them_a_notification_they_count_read_and_delete()
    {
        // The handler is the assignee and the administrator does the assigning, so the
        // notification must reach a user other than the one who acted.
        var handler = host.Handler;
        var name = "Toewijzen " + Guid.NewGuid().ToString("N")[..6];
        var dossierId = await CreateAsync(name);
        // Notifications mention the dossier as #d{id}. The doubled braces in the interpolated
        // string produce literal braces, so for dossier 42 the text searched for is #d{42}.
        Assert.DoesNotContain($"#d{{{dossierId}}}", (await Notifications()).ToString());

        await host.SendAsync(host.Administrator, HttpMethod.Patch, "api/dossiers/v1/dossier/AssignTo", new { dossier = new { dossierId, userExternalId = new[] { handler.UserId } } });
        // Running the polling job once here takes the place of its schedule before the handler's
        // notifications are read.
        await host.Services.GetRequiredService<MessagePollingBackgroundJob>().DoWork();

        var unread = await host.SendAsync(handler, HttpMethod.Get, $"api/users/v1/notification/unRead?userId={handler.UserId}");
        // The check is >= 1 rather than exact because earlier tests may have left unread
        // notifications for the same handler in the shared fixture.
        Assert.True(unread.GetProperty("total").GetInt32() >= 1, unread.ToString());
        // Single both finds this dossier's notification and checks that the assignment gave
        // exactly one; its id is needed for the delete below.
        var notification = (await Notifications()).GetProperty("notifications").EnumerateArray()
            .Single(n => n.GetProperty("message").GetString()!.Contains($"#d{{{dossierId}}}", StringComparison.Ordinal));
        // After the assignment the dossier also appears in the handler's own list, not only in the
        // administrator's.
        Assert.Contains(name, (await host.SendAsync(handler, HttpMethod.Get, "api/dossiers/v1/dossier/GetAll?pageNumber=0&pageSize=100")).ToString());

        // The delete takes a JSON body with the user id and a list of notification ids, not query
        // parameters.
        await host.SendAsync(handler, HttpMethod.Delete, "api/users/v1/notification/delete", new { userId = handler.UserId, notificationIds = new[] { notification.GetProperty("id").GetGuid() } });
        Assert.DoesNotContain($"#d{{{dossierId}}}", (await Notifications()).ToString());
        // Unlike the >= 1 check above, this unread count is exact.
        Assert.Equal(0, (await host.SendAsync(handler, HttpMethod.Get, $"api/users/v1/notification/unRead?userId={handler.UserId}")).GetProperty("total").GetInt32());

        // This local function reads the handler's first 100 notifications; each call fetches them
        // again, so it sees the list as it stands at that step.
        Task<JsonElement> Notifications() => host.SendAsync(handler, HttpMethod.Get, $"api/users/v1/notification?userId={handler.UserId}&pageNumber=0&pageSize=100");
    }

    [Fact]
    public async Task The_functional_log_tells_what_was_done_to_the_dossier()
    {
        var admin = host.Administrator;
        var name = "Logboek " + Guid.NewGuid().ToString("N")[..6];
        var dossierId = await CreateAsync(name);
        // The rename produces the second expected entry, which carries both the old and the new
        // name.
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/Name", new { dossier = new { dossierId, dossierName = name + " B" } });

        // Log messages wrap values in braces: the user name as {name} and a quoted string as
        // {"name"}. The triple braces in the interpolated string yield one literal pair around the
        // user name.
        await FunctionalLogAsync(dossierId,
            $"{{{admin.UserName}}} heeft het dossier aangemaakt.",
            $"{{{admin.UserName}}} heeft de naam van het dossier aangepast van {{\"{name}\"}} naar {{\"{name} B\"}}.");
    }

    [Fact]
    public async Task The_functional_log_names_the_users_assigned_to_and_removed_from_the_dossier()
    {
        var admin = host.Administrator;
        var dossierId = await CreateAsync("Toegewezen " + Guid.NewGuid().ToString("N")[..6]);
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/AssignTo", new { dossier = new { dossierId, userExternalId = new[] { host.Handler.UserId } } });
        // Sending an empty user list replaces the assignment, which the log is expected to record
        // as the handler's removal.
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/AssignTo", new { dossier = new { dossierId, userExternalId = Array.Empty<Guid>() } });

        await FunctionalLogAsync(dossierId,
            $"{{{admin.UserName}}} heeft de gebruikers {{\"{host.Handler.UserName}\"}} aan het dossier toegevoegd.",
            $"{{{admin.UserName}}} heeft de gebruikers {{\"{host.Handler.UserName}\"}} uit het dossier verwijderd.");
    }

    [Fact]
    public async Task The_functional_log_groups_uploaded_documents_in_one_entry_at_the_time_of_the_upload()
    {
        var admin = host.Administrator;
        var dossierId = await CreateAsync("Uploads " + Guid.NewGuid().ToString("N")[..6]);
        // This is the lower bound for the upload entry's time, with five seconds of slack.
        var before = DateTime.UtcNow.AddSeconds(-5);
        foreach (var fileName in new[] { "een.txt", "twee.txt" })
        {
            // ApiHost.UploadForm builds the multipart body; each file's content is its own name as
            // UTF-8 bytes.
            using var form = ApiHost.UploadForm(dossierId, fileName, Encoding.UTF8.GetBytes(fileName), "text/plain");
            var upload = await host.SendRawAsync(admin, HttpMethod.Post, "api/dossiermanager/v1/document", form);
            Assert.True(upload.IsSuccessStatusCode, await upload.Content.ReadAsStringAsync());
        }

        var created = $"{{{admin.UserName}}} heeft het dossier aangemaakt.";
        // Both uploads are expected in one entry with the count in braces, {2}, not in one entry
        // per document.
        var uploaded = $"{{{admin.UserName}}} heeft {{2}} Documenten aangemaakt.";
        var logs = await FunctionalLogAsync(dossierId, created, uploaded);
        var uploadedAt = logs[uploaded];
        // The upload entry's time must fall between five seconds before the uploads began and five
        // seconds after now.
        Assert.InRange(uploadedAt, before, DateTime.UtcNow.AddSeconds(5));
        // The upload entry must also not be earlier than the creation entry; the "o" format in the
        // failure message shows both times in full.
        Assert.True(uploadedAt >= logs[created], $"{uploadedAt:o} before {logs[created]:o}");
    }

    /// <summary>Runs the compose job until the expected entries are composed, then reads the log back as the portal does (message → time).</summary>
    private async Task<Dictionary<string, DateTime>> FunctionalLogAsync(int dossierId, params string[] expected)
    {
        // The log events reach the Seq stand-in in batches; the compose job is run here as Hangfire would.
        using var scope = host.Services.CreateScope();
        var logging = scope.ServiceProvider.GetRequiredService<IFunctionalLoggingService>();
        // ComposeLogs is polled up to 40 times, 500 ms apart (about 20 seconds), and polling stops
        // once every expected message is among the composed ones; Except leaves the messages not
        // yet seen. If they never all arrive, the loop ends and the assert below fails.
        for (var attempt = 0; attempt < 40 && expected.Except((await logging.ComposeLogs(dossierId)).Select(l => l.Message)).Any(); attempt++)
        {
            await Task.Delay(500);
        }

        // Only after ComposeAndInsert are the entries read back over getLogs.
        await logging.ComposeAndInsert(dossierId);
        // The entries are keyed by message text, which callers use to look up each entry's time.
        var logs = (await host.SendAsync(host.Administrator, HttpMethod.Get, $"api/dossiers/v1/logging/getLogs?dossierId={dossierId}")).GetProperty("logs")
            .EnumerateArray().ToDictionary(l => l.GetProperty("message").GetString()!, l => l.GetProperty("timeStamp").GetDateTime());
        Assert.All(expected, message => Assert.Contains(message, logs.Keys));
        return logs;
    }

    [Fact]
    public async Task The_daily_metrics_job_stores_yesterday_and_the_current_metric_counts_the_involved_users()
    {
        var admin = host.Administrator;
        var dossierId = await CreateAsync("Metriek " + Guid.NewGuid().ToString("N")[..6]);
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/AssignTo", new { dossier = new { dossierId, userExternalId = new[] { host.Handler.UserId } } });
        var current = await host.SendAsync(admin, HttpMethod.Get, $"api/dossiers/v1/metric/getCurrentMetric?dossierId={dossierId}");
        // Two involved users are expected: the administrator who made the dossier and the assigned
        // handler.
        Assert.Equal(2, current.GetProperty("totalInvolvedUsers").GetInt32());

        // As if the dossier was made yesterday: the daily job stores rows up to yesterday.
        await host.ExecuteAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"CreatedAt\" = \"CreatedAt\" - interval '1 day' WHERE \"Id\" = @id", ("id", dossierId));
        // The daily job is resolved from the container and run once, now that the backdated
        // dossier existed yesterday.
        await host.Services.GetRequiredService<DailyMetricsJob>().DoWork();

        // The metric route takes its start date as dd-MM-yyyy; yesterday is taken in UTC.
        var yesterday = DateTime.UtcNow.AddDays(-1).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        var metrics = await host.SendAsync(admin, HttpMethod.Get, $"api/dossiers/v1/metric/getMetric?dossierId={dossierId}&startDate={yesterday}");
        // Assert.Single also checks that, from yesterday on, the job stored exactly one row for
        // this dossier.
        var row = Assert.Single(metrics.EnumerateArray());
        Assert.Equal(2, row.GetProperty("totalInvolvedUsers").GetInt32());
    }

    [Fact]
    public async Task The_deadline_filter_lists_only_the_dossiers_of_each_chosen_bucket()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        // The expired dossier is made with a valid deadline and then moved three days back in SQL,
        // because the API refuses a past deadline.
        var expired = await CreateAsync("Verlopen " + tag);
        await host.ExecuteAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"Deadline\" = current_date - 3 WHERE \"Id\" = @id", ("id", expired));
        // A deadline five days ahead is expected in the near-expiry bucket, and the default one
        // month ahead in the within-term bucket.
        await CreateAsync("Bijna " + tag, DateTime.Today.AddDays(5));
        await CreateAsync("Ruim " + tag);

        foreach (var (bucket, expected) in new[] { (DeadlineStatus.Expired, "Verlopen"), (DeadlineStatus.NearExpiry, "Bijna"), (DeadlineStatus.WithinTerm, "Ruim") })
        {
            // QueryParameterSerializer turns the portal's query object into the query string, so
            // the chosen bucket is encoded as the portal encodes it.
            var query = QueryParameterSerializer.SerializeFromEntityWithAttribute(new GetAllDossiersQuery { SelectedDeadlines = [bucket], PageNumber = 0, PageSize = 100 });
            var list = await host.SendAsync(host.Administrator, HttpMethod.Get, "api/dossiers/v1/dossier/GetAll?" + query);
            var dossiers = list.GetProperty("dossiers").EnumerateArray().Select(d => d.GetProperty("dossierName").GetString()!).ToList();
            // Only names ending in this run's tag are compared, since other tests' dossiers share
            // the database; each bucket must hold exactly its own dossier.
            Assert.Equal([expected + " " + tag], dossiers.Where(name => name.EndsWith(tag, StringComparison.Ordinal)));
            // The total must equal the number of names on the page, so the filter applies to the
            // count too; this holds while all matches fit in 100.
            Assert.Equal(dossiers.Count, list.GetProperty("total").GetInt32());
        }
    }

    [Fact]
    public async Task The_report_carries_the_daily_metric_and_with_history_the_removed_dossiers()
    {
        var admin = host.Administrator;
        var tag = Guid.NewGuid().ToString("N")[..6];
        var measured = await CreateAsync("Rapport " + tag);
        // This dossier is backdated one day and measured by the daily job, so it has a stored
        // metric for yesterday.
        await host.ExecuteAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"CreatedAt\" = \"CreatedAt\" - interval '1 day' WHERE \"Id\" = @id", ("id", measured));
        await host.Services.GetRequiredService<DailyMetricsJob>().DoWork();
        var removed = await CreateAsync("Opgeruimd " + tag);
        // The second dossier is marked removed, given yesterday as its planned removal date and
        // deleted by the job, so it exists only as history.
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/MarkRemoved", new { dossier = new { dossierId = removed, virtualTenantId = host.VirtualTenantId, isRemoved = true } });
        await host.ExecuteAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"PlannedRemovalDate\" = current_date - 1 WHERE \"Id\" = @id", ("id", removed));
        await host.Services.GetRequiredService<DailyDossierDeletionJob>().DoWork();

        var report = await Report(includeRemovedDossiers: false);
        // With the Expired bucket chosen, nothing matches the tag, because both dossiers'
        // deadlines are a month ahead.
        Assert.Empty((await Report(includeRemovedDossiers: false, [DeadlineStatus.Expired])).Dossiers);
        // Without history only the measured dossier is listed; the deleted one is left out.
        var dossier = Assert.Single(report.Dossiers);
        Assert.Equal(measured, dossier.DossierNumber);
        var yesterday = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-1));
        // Yesterday's metric counts one involved user, the creator, because no one else was
        // assigned.
        Assert.Equal((yesterday, 1), (dossier.Metric!.MetricDate, dossier.Metric.TotalInvolvedUsers));
        Assert.Equal(yesterday, Assert.Single(dossier.Snapshots).Date);

        // "Toon historie" sends no deadline either.
        Assert.Equal([measured, removed], (await Report(includeRemovedDossiers: true)).Dossiers.Select(d => d.DossierNumber).Order());

        // The report searches on the tag, so only this test's two dossiers can match; the JSON is
        // read case-insensitively into the portal's result type.
        async Task<PortalReportResult> Report(bool includeRemovedDossiers, List<DeadlineStatus>? deadlines = null) =>
            (await host.SendAsync(admin, HttpMethod.Get, "api/dossiers/v1/dossier/ManagementInformationDetails?" + QueryParameterSerializer.SerializeFromEntityWithAttribute(
                new PortalReportQuery { SearchTerm = tag, SelectedDeadlines = deadlines, IncludeRemovedDossiers = includeRemovedDossiers, PageNumber = 0, PageSize = 100 })))
            .Deserialize<PortalReportResult>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
    }

    [Fact]
    public async Task A_removed_dossier_is_gone_from_the_list_and_the_daily_deletion_job_deletes_it_once_its_date_has_passed()
    {
        var admin = host.Administrator;
        var name = "Weg " + Guid.NewGuid().ToString("N")[..6];
        var dossierId = await CreateAsync(name);
        // MarkRemoved drops the dossier from the list at once, but the checks below show that its
        // row stays.
        await host.SendAsync(admin, HttpMethod.Patch, "api/dossiers/v1/dossier/MarkRemoved", new { dossier = new { dossierId, virtualTenantId = host.VirtualTenantId, isRemoved = true } });
        Assert.DoesNotContain(name, (await host.SendAsync(admin, HttpMethod.Get, "api/dossiers/v1/dossier/GetAll?pageNumber=0&pageSize=100")).ToString());

        const string Rows = "SELECT count(*) FROM \"Dossiers\".\"Dossier\" WHERE \"Id\" = @id";
        // Run before the planned removal date has passed, the deletion job keeps the row.
        await host.Services.GetRequiredService<DailyDossierDeletionJob>().DoWork();
        Assert.Equal(1, await host.CountAsync(Rows, ("id", dossierId)));

        // Setting the planned removal date to yesterday makes the row due for deletion.
        await host.ExecuteAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"PlannedRemovalDate\" = current_date - 1 WHERE \"Id\" = @id", ("id", dossierId));
        await host.Services.GetRequiredService<DailyDossierDeletionJob>().DoWork();
        Assert.Equal(0, await host.CountAsync(Rows, ("id", dossierId)));
        // The dossier's DossierStats row survives the deletion of the dossier itself.
        Assert.Equal(1, await host.CountAsync("SELECT count(*) FROM \"Dossiers\".\"DossierStats\" WHERE \"DossierId\" = @id", ("id", dossierId)));
    }

    [Fact]
    public async Task Whats_new_and_the_manual_are_served_from_the_files_beside_the_api()
    {
        var whatsNew = await host.SendAsync(host.Handler, HttpMethod.Post, "api/dossiermanager/v1/document/whatsnew", new { });
        // The content must be exactly the text of Manuals/WhatsNew.txt in the test's output
        // directory.
        Assert.Equal(await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "Manuals", "WhatsNew.txt")), whatsNew.GetProperty("content").GetString());

        using var manual = await host.SendRawAsync(host.Handler, HttpMethod.Post, "api/dossiermanager/v1/document/manual", new { });
        Assert.Equal("application/pdf", manual.Content.Headers.ContentType?.MediaType);
        // A PDF starts with the bytes %PDF-, so the first five bytes read as ASCII identify the
        // manual's format.
        Assert.StartsWith("%PDF-", System.Text.Encoding.ASCII.GetString(await manual.Content.ReadAsByteArrayAsync())[..5]);
    }

    /// <summary>
    /// This builds the portal's create body: the name, a fixed applicant, the deadline as a
    /// DateOnly and the host's workflow.
    /// </summary>
    private object Create(string name, DateTime deadline) => new
    {
        dossier = new { dossierName = name, applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(deadline), workflowId = host.WorkflowId }
    };

    /// <summary>
    /// The deadline defaults to one month from today, which the API accepts; the new dossier's id
    /// is read from the response.
    /// </summary>
    private async Task<int> CreateAsync(string name, DateTime? deadline = null) =>
        (await host.SendAsync(host.Administrator, HttpMethod.Post, "api/dossiermanager/v1/dossier", Create(name, deadline ?? DateTime.Today.AddMonths(1)))).GetProperty("dossierId").GetInt32();
}
