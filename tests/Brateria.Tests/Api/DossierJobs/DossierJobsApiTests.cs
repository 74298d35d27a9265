/*
 * Drives dossier jobs end to end through DossierJobsApiHost, which supplies a dossier with
 * uploaded documents, authorised send helpers, a client for the search index and a client for the
 * processing system. The tests act as the portal or an outside system would. They cover an export
 * zip named by the saved file-name setting, downloaded and then cleaned up, and an external export
 * that the processing system records and downloads, refused for a dossier without export settings.
 * They also cover a comparison over indexed text, mail headers that form a thread, and an
 * ask-reply query that fills a named subset. Work that the API runs in the background is awaited
 * with WaitForAsync, bounded by Patience.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Npgsql;

namespace Brateria.Tests.Api.DossierJobs;

/// <summary>
/// Jobs N, O, P, Q and S through the API behind its licence check, on a dossier whose documents were
/// uploaded over the API: export with the saved file-name setting, compare, the e-mail cluster and an
/// ask-reply search.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class DossierJobsApiTests(DossierJobsApiHost host) : IClassFixture<DossierJobsApiHost>
{
    /// <summary>
    /// The upper bound for each WaitForAsync loop; once it passes, the last read is returned and
    /// the caller's assertion reports that state.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(90);

    [Fact]
    public async Task An_export_is_processed_into_a_zip_named_per_the_file_name_setting_and_cleanup_removes_it()
    {
        // The setting is saved before the export starts, so the entry names checked in the zip
        // come from it.
        await host.SendAsync(HttpMethod.Post, "api/dossiers/v1/ExportFileNameSetting", new
        {
            exportFileNameSetting = new { dossierId = host.DossierId, separator = 2, partsMapping = 15, templateMapping = "{\"Id\" : \"ID{value}\"}", prefix = "WOO", suffix = "" }
        });

        var started = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier/export", new
        {
            export = new
            {
                dossierId = host.DossierId, includeInventoryList = true, includeOriginalFiles = true, includeIntermediateFiles = false,
                includeAnonymizedFiles = false, includeAnnotation = false, includePageNumbers = false, includeFilename = false,
                selectedDocuments = Array.Empty<Guid>(), annotationPosition = 0, fromWorkflow = false, blockZipParts = true,
                columnMap = new Dictionary<string, object> { ["A"] = new { propertyName = 0, headerName = "Nummer" } }
            }
        });
        // The export runs after the call returns; its id is polled below until the status settles.
        var exportId = started.GetProperty("exportId").GetGuid();

        // The wait ends on either final status, so a failure stops it early and the next assertion
        // prints the whole export object.
        var export = await WaitForAsync(() => host.SendAsync(HttpMethod.Get, $"api/dossiermanager/v1/dossier/export/{exportId}"),
            e => e.GetProperty("status").GetString() is "Completed" or "Failed");
        Assert.True(export.GetProperty("status").GetString() == "Completed", export.ToString());

        using (var download = await host.SendRawAsync(HttpMethod.Get, $"api/files/v1/file/export/{exportId}/download"))
        {
            Assert.True(download.IsSuccessStatusCode, await download.Content.ReadAsStringAsync());
            using var zip = new ZipArchive(await download.Content.ReadAsStreamAsync());
            var names = zip.Entries.Select(e => e.FullName).ToList();
            // Exactly one inventory workbook is expected; it is matched by prefix and extension
            // because the rest of its name is not fixed here.
            Assert.Single(names, n => n.StartsWith("Inventarislijst", StringComparison.Ordinal) && n.EndsWith(".xlsx", StringComparison.Ordinal));
            // There must be three original files with the setting's "WOO-" prefix; the message
            // lists every entry and the export object for diagnosis.
            Assert.True(names.Count(n => n.StartsWith("Origineel/WOO-", StringComparison.Ordinal)) == 3, string.Join(", ", names) + " " + export);
            // Pinning one full name checks how the separator, template mapping and parts are
            // combined, not just the prefix.
            Assert.Contains("Origineel/WOO-3-ID3-notulen-raad.pdf", names);
        }

        // The export's file name, not its id, is the key for the outside download and for the
        // cleanup.
        var fileName = export.GetProperty("fileName").GetString()!;
        using (var outside = await DownloadAsOutsideSystemAsync(fileName))
        {
            Assert.True(outside.IsSuccessStatusCode, await outside.Content.ReadAsStringAsync());
            // The Content-Disposition file name may come quoted, hence the Trim; the served name
            // is the export's file name plus ".zip".
            Assert.Equal(fileName + ".zip", outside.Content.Headers.ContentDisposition?.FileName?.Trim('"'));
        }

        await host.SendAsync(HttpMethod.Post, "api/files/v1/file/export/download/cleanup", new { cleanupCommand = new { dossierId = host.DossierId, fileName } });

        // Exports are stored under files root / virtual tenant id / dossier id / Exports; any
        // entry there that still contains the file name means the cleanup left files behind.
        var exports = Path.Combine(host.FilesRoot, host.VirtualTenantId.ToString(), host.DossierId.ToString(CultureInfo.InvariantCulture), "Exports");
        Assert.Empty(Directory.GetFileSystemEntries(exports).Where(e => e.Contains(fileName, StringComparison.Ordinal)));
        using var gone = await host.SendRawAsync(HttpMethod.Get, $"api/files/v1/file/export/{exportId}/download");
        // Once the files are gone, the download by export id must fail as well.
        Assert.False(gone.IsSuccessStatusCode);
    }

    [Fact]
    public async Task An_export_to_the_workflow_reaches_the_processing_system_which_downloads_it_and_one_without_export_settings_is_refused()
    {
        // As the portal sends it before the user sorts (no orderByFieldName); without an inventory list
        // and its column map.
        object Export(int dossierId) => new
        {
            export = new
            {
                dossierId, includeInventoryList = false, includeOriginalFiles = true, includeIntermediateFiles = false, includeAnonymizedFiles = false,
                includeAnnotation = false, includePageNumbers = false, selectedDocuments = Array.Empty<Guid>(), orderByFieldName = (string?)null
            }
        };

        // The response is not used; the export is checked on the processing side, as that system
        // saw it.
        await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier/export/external", Export(host.DossierId));

        // Last picks the most recent process named "exporting", in case earlier runs or tests
        // added others.
        var process = (await host.Processing.GetFromJsonAsync<JsonElement>("api/enterprise/v1/process/GetAll")).EnumerateArray().Last(p => p.GetProperty("activityName").GetString() == "exporting");
        var kept = await host.Processing.GetFromJsonAsync<JsonElement>($"manualvalidation/{host.DossierId}/process/{process.GetProperty("id").GetInt32()}");
        // The first kept entry holds the request body the API sent to the processing system.
        var sent = kept[0].GetProperty("request");
        // Comparing the three ids as one sequence shows all of them at once when any one differs.
        Assert.Equal([11, 13, 12], new[] { "projectId", "accountId", "workflowId" }.Select(n => sent.GetProperty(n).GetInt32()));
        Assert.Equal(("Wegen", host.VirtualTenantId, 0), (sent.GetProperty("dossierName").GetString(), sent.GetProperty("virtualTenantId").GetGuid(), sent.GetProperty("partCount").GetInt32()));
        using (var download = await DownloadAsOutsideSystemAsync(sent.GetProperty("fileName").GetString()!))
        {
            Assert.True(download.IsSuccessStatusCode, await download.Content.ReadAsStringAsync());
            // The downloaded length must equal the fileSize the API announced, so the outside
            // system gets the whole file.
            Assert.Equal(sent.GetProperty("fileSize").GetInt64(), (await download.Content.ReadAsByteArrayAsync()).LongLength);
        }

        // A second dossier is made with the same workflow and a deadline a month ahead, but with
        // no export settings saved.
        var withoutSettings = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier", new
        {
            dossier = new { dossierName = "Zonder export", applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(1)), workflowId = host.WorkflowId }
        });
        using var refused = await host.SendRawAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier/export/external", Export(withoutSettings.GetProperty("dossierId").GetInt32()));
        Assert.False(refused.IsSuccessStatusCode);
        // The refusal must carry this exact reason, so a failure for any other cause does not
        // pass.
        Assert.Contains("Export settings not set on dossier", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_comparison_pairs_the_two_documents_whose_indexed_text_is_alike()
    {
        // The first two texts differ only in their first word and the third shares little with
        // them, so only the first two should be paired.
        await IndexAsync(host.DocumentIds[0], "Besluit over het onderhoud van de wegen in de gemeente Noord. Het college herstelt de wegen in 2027.");
        await IndexAsync(host.DocumentIds[1], "Advies over het onderhoud van de wegen in de gemeente Noord. Het college herstelt de wegen in 2027.");
        await IndexAsync(host.DocumentIds[2], "Notulen van de raadsvergadering over de begroting en de belastingen.");

        // Another API host on the same database may take the job and run it against its own index;
        // a finished job is gone, so asking again schedules a new one.
        var similars = await WaitForAsync(async () =>
            {
                await host.SendAsync(HttpMethod.Post, "api/dossiers/v1/dossier/Compare", new { dossierToCompare = new { dossierId = host.DossierId } });
                // Similars for the first document is read after each request, and the wait ends
                // once the second document appears in it.
                return await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/Similars?documentId={host.DocumentIds[0]}&dossierId={host.DossierId}");
            },
            s => s.EnumerateArray().Any(d => d.GetProperty("documentId").GetGuid() == host.DocumentIds[1]));
        var similarIds = similars.EnumerateArray().Select(d => d.GetProperty("documentId").GetGuid()).ToList();
        Assert.Contains(host.DocumentIds[1], similarIds);
        // The third document must not be grouped with the first.
        Assert.DoesNotContain(host.DocumentIds[2], similarIds);
        // A run still going (asked above, here or on another host) flags documents before it groups
        // them, so the answer for the ungrouped document settles when the run ends.
        var unlike = await WaitForAsync(
            () => host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/Similars?documentId={host.DocumentIds[2]}&dossierId={host.DossierId}"),
            u => u.EnumerateArray().All(d => d.GetProperty("documentId").GetGuid() == host.DocumentIds[2]));
        // Once the run settles, the third document's list may hold only itself or be empty,
        // because All is true for an empty array.
        Assert.DoesNotContain(unlike.EnumerateArray(), d => d.GetProperty("documentId").GetGuid() != host.DocumentIds[2]);
    }

    [Fact]
    public async Task The_processing_systems_mail_headers_make_a_thread_on_the_email_page()
    {
        await PostMailVersionAsync(host.DocumentIds[0], "<vraag@gemeente.nl>", null, "Wob-verzoek");
        // The second mail's In-Reply-To repeats the first mail's Message-Id, which should join the
        // two into one thread.
        await PostMailVersionAsync(host.DocumentIds[1], "<antwoord@example.org>", "<vraag@gemeente.nl>", "RE: Wob-verzoek");

        var emails = await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/email/getEmails?dossierId={host.DossierId}");

        var thread = emails.EnumerateArray().ToList();
        // The exact sequence is checked: the question first, then the reply, and no other entries
        // for this dossier.
        Assert.Equal([host.DocumentIds[0], host.DocumentIds[1]], thread.Select(e => e.GetProperty("documentId").GetGuid()));
        // The first mail counts as answered because the second one replies to it.
        Assert.True(thread[0].GetProperty("hasResponse").GetBoolean());
        // The header was sent in angle brackets and comes back without them.
        Assert.Equal("vraag@gemeente.nl", thread[1].GetProperty("inReplyTo").GetString());
    }

    [Fact]
    public async Task An_ask_reply_query_is_run_and_puts_the_matching_documents_into_the_subset_it_names()
    {
        // Indexing under the same ids replaces the comparison test's texts; "begroting" now occurs
        // only in the second and third, so those two are the expected results.
        await IndexAsync(host.DocumentIds[0], "Besluit over het onderhoud van de wegen in de gemeente Noord.");
        await IndexAsync(host.DocumentIds[1], "Advies over de begroting voor het onderhoud van de wegen.");
        await IndexAsync(host.DocumentIds[2], "Notulen van de raadsvergadering over de begroting en de belastingen.");

        // Another API host on the same database may claim a waiting query and search its own index,
        // which leaves it in progress; a new query is then asked until one is run here. As the portal
        // asks it: the subset name in the JSON data, created at the start and filled per batch.
        var asked = DateTime.MinValue;
        var queries = await WaitForAsync(async () =>
            {
                // Because asked starts at DateTime.MinValue, the first poll sends a query at once;
                // after that a new one goes out at most every four seconds while reads repeat
                // every half second.
                if (DateTime.UtcNow - asked > TimeSpan.FromSeconds(4))
                {
                    await host.SendAsync(HttpMethod.Post, "api/askreply/v1/searchquery", new
                    {
                        query = "begroting", dossierId = host.DossierId, userId = host.UserExternalId, jsonData = "{\"SubsetName\":\"Zoek begroting\"}",
                        onStartActions = new[] { new { type = 4 } }, onBatchCompletedActions = new[] { new { type = 5 } }
                    });
                    asked = DateTime.UtcNow;
                }

                // The list holds every query of the dossier, including ones left in progress by
                // another host.
                return await host.SendAsync(HttpMethod.Get, $"api/askreply/v1/searchquery?dossierId={host.DossierId}");
            },
            q => q.EnumerateArray().Any(x => x.GetProperty("state").GetInt32() == 4));
        // Ordering by the state-4 flag puts such a query first; if Patience ran out without one,
        // the next assertion fails.
        var query = queries.EnumerateArray().OrderByDescending(x => x.GetProperty("state").GetInt32() == 4).First();
        Assert.Equal(4, query.GetProperty("state").GetInt32());
        Assert.Equal("begroting", query.GetProperty("query").GetString());

        await using var connection = new NpgsqlConnection(host.Configuration["ConnectionStrings:DossierManager"]);
        await connection.OpenAsync();
        // The stored results for this query id are the set that the named subset must match.
        await using var command = new NpgsqlCommand("SELECT \"DossierDocumentId\" FROM \"AskReply\".\"SearchResult\" WHERE \"SearchQueryId\" = @id", connection);
        command.Parameters.AddWithValue("id", query.GetProperty("id").GetGuid());
        var found = new List<Guid>();
        await using (var reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                found.Add(reader.GetGuid(0));
            }
        }

        // Both sides are ordered, so the check does not depend on the order in which rows come
        // back.
        Assert.Equal(new[] { host.DocumentIds[1], host.DocumentIds[2] }.Order(), found.Order());
        var subsets = await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/subset/GetByDossierId?dossierId={host.DossierId}");
        // Several queries may each have made a subset with this name, so every one of them must
        // hold exactly the found documents.
        var made = subsets.EnumerateArray().Where(s => s.GetProperty("subsetName").GetString() == "Zoek begroting").ToList();
        Assert.NotEmpty(made);
        foreach (var subset in made)
        {
            // A single page of ten is enough for the two expected members.
            var members = await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/GetBySubsetId?dossierId={host.DossierId}&subsetId={subset.GetProperty("id").GetGuid()}&page=0&pageSize=10");
            Assert.Equal(found.Order(), Subsets.SubsetApiTests.DocumentIds(members).Order());
        }
    }

    // As the processing system would: the document's text goes into the index over HTTP.
    private async Task IndexAsync(Guid documentId, string content)
    {
        // The PUT stores the document under its id, so indexing again replaces the earlier text;
        // the routing parameter places it by dossier id.
        var json = JsonSerializer.Serialize(new { id = documentId, documentId, dossierId = host.DossierId, content });
        using var response = await host.Elastic.PutAsync($"default-documents-1/_doc/{documentId}?routing={host.DossierId}",
            new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
        // A failed index write stops the test here rather than surfacing later as a missing search
        // result.
        response.EnsureSuccessStatusCode();
    }

    // As the processing system would: the active version of a mail document, with its headers, by API key.
    private async Task PostMailVersionAsync(Guid documentId, string messageId, string? inReplyTo, string subject)
    {
        // Each form posts a new version of an existing document (ParentId) with its mail headers,
        // a fresh transaction id and a generated PDF as the file.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
            { new StringContent(documentId.ToString()), "Document.ParentId" },
            { new StringContent(host.VirtualTenantId.ToString()), "Document.VirtualTenantId" },
            { new StringContent(Guid.NewGuid().ToString()), "Document.TransactionId" },
            { new StringContent("2"), "Document.Source" },
            { new StringContent(messageId), "Document.EmailHeaders.MessageId" },
            { new StringContent(subject), "Document.EmailHeaders.Subject" },
            { new StringContent("jan@gemeente.nl"), "Document.EmailHeaders.From" },
            { new StringContent("burger@example.org"), "Document.EmailHeaders.To" },
            { new StringContent(DateTime.UtcNow.ToString("O")), "Document.EmailHeaders.TimeStamp" },
            { new ByteArrayContent(DossierJobsApiHost.Pdf(subject)), "Document.FormFile", "mail.pdf" }
        };
        // InReplyTo is added only when given, so the first mail has no such field at all rather
        // than an empty one.
        if (inReplyTo != null)
        {
            form.Add(new StringContent(inReplyTo), "Document.EmailHeaders.InReplyTo");
        }

        var request = new HttpRequestMessage(HttpMethod.Post, "api/dossiermanager/v1/document/Child") { Content = form };
        // The API key, not a bearer token, authorises this call, as it would for the processing
        // system.
        request.Headers.Add("X-API-key", host.Configuration["ApiKey"]);
        using var response = await host.Client.SendAsync(request);
        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
    }

    // As an outside system: the whole export by its file name (no partId), with the API key.
    private Task<HttpResponseMessage> DownloadAsOutsideSystemAsync(string fileName)
    {
        // The file name is escaped for the query string; no partId is given, so the whole export
        // is asked for.
        var request = new HttpRequestMessage(HttpMethod.Get, $"api/files/v1/file/export/download/external?dossierId={host.DossierId}&fileName={Uri.EscapeDataString(fileName)}&virtualTenantId={host.VirtualTenantId}");
        request.Headers.Add("X-API-key", host.Configuration["ApiKey"]);
        return host.Client.SendAsync(request);
    }

    private static async Task<JsonElement> WaitForAsync(Func<Task<JsonElement>> read, Func<JsonElement, bool> done)
    {
        // The deadline is fixed before the first read; with 500 ms pauses, 90 seconds allow at
        // most about 180 reads, fewer when reads are slow.
        var until = DateTime.UtcNow + Patience;
        while (true)
        {
            var value = await read();
            // On timeout the last value is returned rather than an exception thrown, so the
            // caller's assertion shows what was actually read.
            if (done(value) || DateTime.UtcNow > until)
            {
                return value;
            }

            await Task.Delay(500);
        }
    }
}
