/*
 * Every fact shares one DocumentApiHost, so all uploads land in the same dossier and processing
 * store. Tests therefore pick out their own documents by id or name, or compare counts taken
 * before and after. Tests act as the portal user through SendAsync and SendRawAsync and as the
 * processing system through SendAsProcessingSystemAsync. They check responses, the dossier
 * listing, the stored files, or single columns read from the database. States, file types and
 * sources are sent as the raw integers the API takes. The Collection attribute places the class in
 * xUnit's "Hangfire job storage" collection, so it does not run in parallel with other classes in
 * that collection.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Brateria.DossierManager.BackgroundJobs;

namespace Brateria.Tests.Api.Documents;

/// <summary>
/// Documents through the API behind its licence check: uploads (portal and external system), the
/// processing system's callbacks, browsing, download and the edits of the document page.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class DocumentApiTests(DocumentApiHost host) : IClassFixture<DocumentApiHost>
{
    [Fact]
    public async Task Uploads_are_numbered_in_turn_stored_as_sent_and_handed_to_the_processing_system_for_unpacking()
    {
        // Counted first because earlier tests in the shared fixture have already handed their own
        // uploads to the processing app.
        var sentBefore = host.Processes.All().Count(p => p.DossierId == host.DossierId);
        var note = Encoding.UTF8.GetBytes("Notitie bij het verzoek");
        var bundle = Zip(("bijlage-a.txt", "A"), ("bijlage-b.txt", "B"));

        var noteId = await host.UploadAsync("notitie.txt", note);
        var bundleId = await host.UploadAsync("bundel.zip", bundle);

        var documents = await host.DocumentsAsync();
        // dossierDocumentId numbers uploads within the dossier in turn: a note numbered 5 means
        // the following bundle must be 6.
        var noteNumber = documents.Single(d => d.GetProperty("documentId").GetGuid() == noteId).GetProperty("dossierDocumentId").GetInt32();
        var bundleNumber = documents.Single(d => d.GetProperty("documentId").GetGuid() == bundleId).GetProperty("dossierDocumentId").GetInt32();
        Assert.Equal(noteNumber + 1, bundleNumber);

        // Reads every file under the files root, including other tests' uploads, so only
        // containment is checked.
        var stored = Directory.EnumerateFiles(host.FilesRoot, "*", SearchOption.AllDirectories).Select(File.ReadAllBytes).ToList();
        Assert.Contains(stored, content => content.SequenceEqual(note));
        Assert.Contains(stored, content => content.SequenceEqual(bundle));

        // Each of the two uploads adds exactly one ProcessStore entry for this dossier.
        Assert.Equal(sentBefore + 2, host.Processes.All().Count(p => p.DossierId == host.DossierId));
        Assert.Equal(10, await host.DocumentColumnAsync(bundleId, "ProcessState")); // Queued while it unpacks
        // The unpack hand-off gives the upload a transaction id, which the callback tests read
        // back and send to the processing endpoints.
        Assert.NotNull(await host.DocumentColumnAsync(bundleId, "TransactionId"));
    }

    [Fact]
    public async Task An_external_system_uploads_with_the_api_key_for_the_user_it_names_and_without_the_key_is_refused()
    {
        // A local function builds a new form for each send, so the two requests do not share one
        // content object. The EXTSYS fields name the fixture's user, identity-provider tenant and
        // virtual tenant.
        MultipartFormDataContent Form() => new()
        {
            { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
            { new StringContent(host.UserName), "Document.EXTSYS_username" },
            { new StringContent(host.IdentityProviderTenantId), "Document.EXTSYS_idPTenantId" },
            { new StringContent(host.VirtualTenantId.ToString()), "Document.EXTSYS_virtualTenantId" },
            { new StringContent("Extern"), "Document.EXTSYS_groups" },
            { new ByteArrayContent(Encoding.UTF8.GetBytes("Van buiten")), "Document.FormFile", "extern-stuk.txt" }
        };

        var created = await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/external", Form()));
        var refused = await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/external", Form(), withApiKey: false);

        var documentId = created.GetProperty("documentId").GetGuid();
        // The listing shows the file name without its extension: "extern-stuk.txt" is listed as
        // "extern-stuk".
        Assert.Contains(await host.DocumentsAsync(), d => d.GetProperty("documentId").GetGuid() == documentId && d.GetProperty("fileName").GetString() == "extern-stuk");
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task The_processing_system_adds_the_archive_s_children_and_finalizing_makes_them_new_under_the_archive()
    {
        var archiveId = await host.UploadAsync("stukken.zip", Zip(("brief.txt", "Brief"), ("memo.txt", "Memo")));
        // Unboxing a null into Guid throws, so the test stops here if the upload got no
        // transaction.
        var transactionId = (Guid)(await host.DocumentColumnAsync(archiveId, "TransactionId"))!;

        var children = new List<Guid>();
        foreach (var name in new[] { "brief.txt", "memo.txt" })
        {
            // Each child is posted under the archive's id and its transaction, marked as unpacked;
            // the response gives the child's id as "id".
            var child = await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Child", new MultipartFormDataContent
            {
                { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
                { new StringContent(archiveId.ToString()), "Document.ParentId" },
                { new StringContent(host.VirtualTenantId.ToString()), "Document.VirtualTenantId" },
                { new StringContent(transactionId.ToString()), "Document.TransactionId" },
                { new StringContent("1"), "Document.Source" },
                { new StringContent("true"), "Document.IsUnpacked" },
                { new StringContent("Verwerker"), "Document.OriginalFileCreatedBy" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes(name)), "Document.FormFile", name }
            }));
            children.Add(child.GetProperty("id").GetGuid());
        }

        // The metadata without the optional originalFileCreatedBy.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/Metadata", new
        {
            documentMetadata = new { documentId = archiveId, dossierId = host.DossierId, externalTenantId = host.VirtualTenantId, calleeAction = 2, documentState = 1 }
        }));
        // Finalizing the archive's transaction is what turns the posted children into listed
        // documents.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiers/v1/document/FinalizeTransaction", new
        {
            transaction = new { transactionId, documentId = archiveId }
        }));

        // Filters to this test's children, because the dossier holds documents from other tests as
        // well.
        var listed = (await host.DocumentsAsync()).Where(d => children.Contains(d.GetProperty("documentId").GetGuid())).ToList();
        Assert.Equal(2, listed.Count);
        Assert.All(listed, d => Assert.Equal(archiveId, d.GetProperty("parentDocumentId").GetGuid()));
        Assert.All(listed, d => Assert.Equal(1, d.GetProperty("state").GetInt32())); // New
        // Finalizing clears the archive's transaction id.
        Assert.Null(await host.DocumentColumnAsync(archiveId, "TransactionId"));

        // A document unpacked from a top-level archive starts its own original hierarchy.
        var hierarchy = await host.SendAsync(HttpMethod.Get, "api/dossiers/v1/document/GetOriginalHierarchyById?documentId=" + children[0]);
        // The hierarchy's root is the child itself, named without its extension ("brief.txt"
        // becomes "brief").
        Assert.Equal("brief", hierarchy.GetProperty("fileName").GetString());
        Assert.Empty(hierarchy.GetProperty("children").EnumerateArray());
    }

    [Fact]
    public async Task A_version_the_processing_system_delivers_is_downloaded_as_its_kind()
    {
        var documentId = await host.UploadAsync("versie.txt", Encoding.UTF8.GetBytes("origineel"));
        var intermediate = Encoding.UTF8.GetBytes("tussentijdse versie");

        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/file", new MultipartFormDataContent
        {
            { new StringContent("4"), "FileType" }, // IntermediateAnonymized
            { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "DossierId" },
            { new StringContent(documentId.ToString()), "DocumentId" },
            { new StringContent(host.VirtualTenantId.ToString()), "ExternalTenantId" },
            { new ByteArrayContent(intermediate) { Headers = { ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain") } }, "File", "versie.txt" }
        }));

        // fileType=1 asks for the original and fileType=4 for the delivered version. SendRawAsync
        // does not check the status, so the comparisons of the bodies are the check.
        using var original = await host.SendRawAsync(HttpMethod.Get, $"api/dossiermanager/v1/document/GetFile?documentId={documentId}&fileType=1");
        using var delivered = await host.SendRawAsync(HttpMethod.Get, $"api/dossiermanager/v1/document/GetFile?documentId={documentId}&fileType=4");
        Assert.Equal("origineel", await original.Content.ReadAsStringAsync());
        Assert.Equal(intermediate, await delivered.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task The_active_version_of_an_e_mail_files_its_headers_and_takes_the_message_id_as_hash()
    {
        var mailId = await host.UploadAsync("bericht.msg", Encoding.UTF8.GetBytes("bericht"));
        var transactionId = (Guid)(await host.DocumentColumnAsync(mailId, "TransactionId"))!;
        // A message id that is unique per run, so the Email row lookup below matches only this
        // test's row.
        var messageId = Guid.NewGuid() + "@example.org";

        // The message id is sent in angle brackets.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Child", new MultipartFormDataContent
        {
            { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
            { new StringContent(mailId.ToString()), "Document.ParentId" },
            { new StringContent(host.VirtualTenantId.ToString()), "Document.VirtualTenantId" },
            { new StringContent(transactionId.ToString()), "Document.TransactionId" },
            { new StringContent("2"), "Document.Source" }, // ActiveDocument
            { new StringContent("<" + messageId + ">"), "Document.EmailHeaders.MessageId" },
            { new StringContent("Wob-verzoek"), "Document.EmailHeaders.Subject" },
            { new StringContent("burger@example.org"), "Document.EmailHeaders.From" },
            { new ByteArrayContent(Encoding.UTF8.GetBytes("Subject: Wob-verzoek")), "Document.FormFile", "bericht.eml" }
        }));

        Assert.Equal(messageId, await host.DocumentColumnAsync(mailId, "DocumentHash"));
        Assert.Equal("Wob-verzoek", await ApiHost.ScalarAsync(host.Configuration, "SELECT \"Subject\" FROM \"Dossiers\".\"Email\" WHERE \"DocumentId\" = @id AND \"MessageId\" = @messageId", ("id", mailId), ("messageId", messageId)));
    }

    [Fact]
    public async Task Finalizing_a_second_upload_of_the_same_file_removes_it_as_a_duplicate_in_a_deduplicating_dossier()
    {
        // The GUID makes this content unique, so only the two uploads below can be duplicates of
        // each other.
        var content = Encoding.UTF8.GetBytes("Hetzelfde besluit " + Guid.NewGuid());
        var firstId = await host.UploadAsync("besluit-eerst.txt", content);
        await FinalizeAsync(firstId);
        var secondId = await host.UploadAsync("besluit-nogmaals.txt", content);
        await FinalizeAsync(secondId);

        // The first upload stays, and only the later copy is removed by deduplication.
        Assert.Equal(false, await host.DocumentColumnAsync(firstId, "IsRemoved"));
        Assert.Equal(true, await host.DocumentColumnAsync(secondId, "IsRemovedWithDeduplication"));
        Assert.DoesNotContain(await host.DocumentsAsync(), d => d.GetProperty("documentId").GetGuid() == secondId);
    }

    /// <summary>The processing system's end of an unpack: the metadata of the upload, then the transaction's finalization.</summary>
    private async Task FinalizeAsync(Guid documentId)
    {
        // Reads the transaction id the upload got; both calls below assert success.
        var transactionId = (Guid)(await host.DocumentColumnAsync(documentId, "TransactionId"))!;
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/Metadata", new
        {
            documentMetadata = new { documentId, dossierId = host.DossierId, externalTenantId = host.VirtualTenantId, originalFileCreatedBy = "Verwerker", calleeAction = 2, documentState = 1 }
        }));
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiers/v1/document/FinalizeTransaction", new
        {
            transaction = new { transactionId, documentId }
        }));
    }

    [Fact]
    public async Task The_attachments_of_a_document_follow_it_in_the_order_they_arrive()
    {
        var letterId = await host.UploadAsync("brief-met-bijlagen.pdf", Pdf("Brief met bijlagen"));
        var transactionId = (Guid)(await host.DocumentColumnAsync(letterId, "TransactionId"))!;
        // The parent's path, which each attachment's path must extend.
        var parentPath = (string)(await host.DocumentColumnAsync(letterId, "HierarchyString"))!;

        var attachments = new List<Guid>();
        foreach (var name in new[] { "bijlage-1.txt", "bijlage-2.txt", "bijlage-3.txt" })
        {
            // The attachments are posted one at a time, so the order they arrive in is the list
            // order.
            var child = await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Child", new MultipartFormDataContent
            {
                { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
                { new StringContent(letterId.ToString()), "Document.ParentId" },
                { new StringContent(host.VirtualTenantId.ToString()), "Document.VirtualTenantId" },
                { new StringContent(transactionId.ToString()), "Document.TransactionId" },
                { new StringContent("1"), "Document.Source" },
                { new StringContent("Verwerker"), "Document.OriginalFileCreatedBy" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes(name)), "Document.FormFile", name }
            }));
            attachments.Add(child.GetProperty("id").GetGuid());
        }

        var paths = new List<string?>();
        foreach (var id in attachments)
        {
            paths.Add((string?)await host.DocumentColumnAsync(id, "HierarchyString"));
        }

        // Each attachment appends its arrival position to the parent's path: a parent path P gives
        // P.1, P.2 and P.3.
        Assert.Equal([parentPath + ".1", parentPath + ".2", parentPath + ".3"], paths);
    }

    /// <summary>
    /// A minimal PDF with a catalog and an empty page tree. The text sits in a PDF comment line, so
    /// it only makes each file's bytes differ.
    /// </summary>
    private static byte[] Pdf(string text) => Encoding.ASCII.GetBytes(
        $"%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\n% {text}\ntrailer<</Root 1 0 R>>\n%%EOF\n");

    [Fact]
    public async Task Processing_callbacks_without_the_api_key_are_refused()
    {
        // A random id with no document behind it: the expected answer is 401, not 404, so the key
        // check must come before any lookup.
        var documentId = Guid.NewGuid();
        var calls = new (HttpMethod Method, string Path, object Body)[]
        {
            (HttpMethod.Post, "api/dossiermanager/v1/document/Child", new MultipartFormDataContent { { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" } }),
            (HttpMethod.Post, "api/dossiermanager/v1/document/file", new MultipartFormDataContent { { new StringContent("1"), "FileType" } }),
            (HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId, state = 8 } }),
            (HttpMethod.Patch, "api/dossiers/v1/document/Metadata", new { documentMetadata = new { documentId, dossierId = host.DossierId } }),
            (HttpMethod.Post, "api/dossiers/v1/document/FinalizeTransaction", new { transaction = new { transactionId = Guid.NewGuid(), documentId } })
        };

        foreach (var (method, path, body) in calls)
        {
            var response = await host.SendAsProcessingSystemAsync(method, path, body, withApiKey: false);
            // The message names the path and status of the call that was not refused.
            Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, $"{path}: {(int)response.StatusCode}");
        }
    }

    [Fact]
    public async Task A_reported_state_must_follow_the_state_rules_and_an_error_keeps_its_note()
    {
        var documentId = await host.UploadAsync("status.txt", Encoding.UTF8.GetBytes("status"));

        // A state jump straight from a fresh upload is refused with 409 and the
        // IllegalStateTransition code.
        var saved = await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId, state = 5 } });
        // An error state is accepted from the same starting point, and its system note is stored
        // with it.
        var error = await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId, state = 8, systemNote = "Niet te lezen" } });

        Assert.Equal(HttpStatusCode.Conflict, saved.StatusCode);
        Assert.Contains("IllegalStateTransition", await saved.Content.ReadAsStringAsync());
        Assert.True(error.IsSuccessStatusCode, await error.Content.ReadAsStringAsync());
        Assert.Equal(8, await host.DocumentColumnAsync(documentId, "ErrorState"));
        Assert.Equal("Niet te lezen", await host.DocumentColumnAsync(documentId, "SystemNote"));
    }

    [Fact]
    public async Task Browsing_filters_by_state_and_name_and_pages_from_page_zero()
    {
        var readyId = await host.UploadAsync("klaar-voor-validatie.txt", Encoding.UTF8.GetBytes("klaar"));
        await host.UploadAsync("wachtend.txt", Encoding.UTF8.GetBytes("wachtend"));
        foreach (var state in new[] { 2, 3 }) // Processing, then ValidationReady
        {
            // Each step must succeed, so the two states are reported in this order.
            await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId = readyId, state } }));
        }

        var ready = await host.DocumentsAsync("&states=3");
        // The search term matches the stored name, which has no extension.
        var named = await host.DocumentsAsync("&searchTerm=wachtend");
        // Page 0 with one item, sorted by file name ascending, must hold the first name of the
        // whole dossier while total still counts every document.
        var firstPage = await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/GetByDossierId?dossierId={host.DossierId}&page=0&pageSize=1&orderByFieldName=FileName&orderAscending=true");
        var all = await host.DocumentsAsync();

        Assert.Equal([readyId], ready.Select(d => d.GetProperty("documentId").GetGuid()));
        Assert.Equal(["wachtend"], named.Select(d => d.GetProperty("fileName").GetString()));
        Assert.Single(firstPage.GetProperty("documents").EnumerateArray());
        Assert.Equal(all.Length, firstPage.GetProperty("total").GetInt32());
        // The expected first name comes from the full listing sorted ordinally, which assumes the
        // API's name order agrees for these names.
        Assert.Equal(all.Select(d => d.GetProperty("fileName").GetString()).Order(StringComparer.Ordinal).First(),
            firstPage.GetProperty("documents")[0].GetProperty("fileName").GetString());
    }

    [Fact]
    public async Task A_downloaded_original_equals_the_uploaded_file()
    {
        var content = Encoding.UTF8.GetBytes("Het originele besluit, byte voor byte");
        var documentId = await host.UploadAsync("besluit.txt", content);

        using var response = await host.SendRawAsync(HttpMethod.Get, $"api/dossiermanager/v1/document/GetFile?documentId={documentId}&fileType=1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The quotes are trimmed because the Content-Disposition file name may arrive quoted.
        Assert.Equal("besluit.txt", response.Content.Headers.ContentDisposition?.FileName?.Trim('"'));
        Assert.Equal(content, await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task Comment_tags_and_file_name_are_edited_a_lock_on_a_new_document_is_refused_and_an_illegal_name_fails_it()
    {
        var documentId = await host.UploadAsync("bewerken.txt", Encoding.UTF8.GetBytes("bewerken"));
        var renamedId = await host.UploadAsync("hernoemen.txt", Encoding.UTF8.GetBytes("hernoemen"));

        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Comment", new { document = new { documentId, comment = "Nakijken" } });
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Tags", new { document = new { documentId, tags = new[] { "wob", "raad" } } });
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/FileName", new { document = new { documentId, fileName = "bewerkt stuk" } });
        // Locking a document that is still new is refused with 409.
        using var locked = await host.SendRawAsync(HttpMethod.Patch, "api/dossiers/v1/document/Lock", new { document = new { documentId, dossierId = host.DossierId, ToLocked = true } });
        // The name contains "/", which the branches below treat as an invalid file-name character.
        using var illegal = await host.SendRawAsync(HttpMethod.Patch, "api/dossiers/v1/document/FileName", new { document = new { documentId = renamedId, fileName = "map/hernoemd" } });

        var document = await host.SendAsync(HttpMethod.Get, "api/dossiers/v1/document/GetById?documentId=" + documentId);
        var tags = await host.SendAsync(HttpMethod.Get, "api/dossiers/v1/document/GetUsedTagsByDossierId?dossierId=" + host.DossierId);
        Assert.Equal("Nakijken", document.GetProperty("comment").GetString());
        Assert.Equal("bewerkt stuk", document.GetProperty("fileName").GetString());
        // The tags are sorted before comparing, so the order the API returns them in does not
        // matter.
        Assert.Equal(["raad", "wob"], document.GetProperty("tags").EnumerateArray().Select(t => t.GetString()).Order());
        Assert.Contains("wob", tags.GetProperty("tags").EnumerateArray().Select(t => t.GetString()));
        Assert.Equal(HttpStatusCode.Conflict, locked.StatusCode);
        // The host's invalid file-name characters: the request's validator refuses the name when the
        // API registers it (it is internal); otherwise the handler keeps it and fails the document.
        const string reason = "De bestandsnaam mag de volgende tekens niet bevatten";
        if (illegal.StatusCode == HttpStatusCode.BadRequest)
        {
            Assert.Contains(reason, await illegal.Content.ReadAsStringAsync());
            Assert.Equal("hernoemen", await host.DocumentColumnAsync(renamedId, "FileName"));
        }
        else
        {
            Assert.Equal(HttpStatusCode.OK, illegal.StatusCode);
            Assert.Equal(9, await host.DocumentColumnAsync(renamedId, "ErrorState"));
            Assert.StartsWith(reason, (string?)await host.DocumentColumnAsync(renamedId, "SystemNote"));
        }
    }

    [Fact]
    public async Task A_finished_document_is_locked_and_unlocked_back_to_finished_and_unlocking_it_again_is_refused()
    {
        var documentId = await host.UploadAsync("afgerond.txt", Encoding.UTF8.GetBytes("afgerond"));
        foreach (var state in new[] { 2, 3, 4, 6, 7 }) // Processing, ValidationReady, Validating, Finalizing, Anonymized ("Afgerond")
        {
            await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId, state } }));
        }

        // Locking a finished document sets its state to 12.
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Lock", new { document = new { documentId, dossierId = host.DossierId, ToLocked = true } });
        var locked = await host.DocumentColumnAsync(documentId, "State");
        // Unlocking returns the document to the state it had before locking, 7.
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Lock", new { document = new { documentId, dossierId = host.DossierId, ToLocked = false } });
        // A second unlock of a document that is no longer locked is refused with 409.
        using var again = await host.SendRawAsync(HttpMethod.Patch, "api/dossiers/v1/document/Lock", new { document = new { documentId, dossierId = host.DossierId, ToLocked = false } });

        Assert.Equal(12, locked); // Locked
        Assert.Equal(7, await host.DocumentColumnAsync(documentId, "State")); // Anonymized
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
    }

    [Fact]
    public async Task A_removed_document_is_restored_a_faulty_one_recovered_and_a_deleted_one_gone()
    {
        var removedId = await host.UploadAsync("weg-en-terug.txt", Encoding.UTF8.GetBytes("weg en terug"));
        var faultyId = await host.UploadAsync("kapot.txt", Encoding.UTF8.GetBytes("kapot"));
        var deletedId = await host.UploadAsync("definitief.txt", Encoding.UTF8.GetBytes("definitief weg"));
        // Puts this document into error state 8 so that Recover below has something to clear.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State", new { document = new { documentId = faultyId, state = 8, systemNote = "Stuk" } }));

        // Removes two documents with one request; the listing is read right away so the removed
        // flag can be checked before Restore.
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Remove", new { documents = new { dossierId = host.DossierId, documentIds = new[] { removedId, deletedId }, comment = "Dubbel" } });
        var afterRemove = await host.DocumentsAsync();
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Restore", new { documents = new { dossierId = host.DossierId, documentIds = new[] { removedId } } });
        // Recover clears the error state that was set above.
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/document/Recover", new { requestData = new { dossierId = host.DossierId, documentIds = new[] { faultyId } } });
        // Delete hides the document from the listing but keeps its row, flagged as IsDeleted.
        await host.SendAsync(HttpMethod.Delete, "api/dossiermanager/v1/document/Delete", new { documents = new { dossierId = host.DossierId, documentIds = new[] { deletedId } } });

        var documents = await host.DocumentsAsync();
        Assert.True(afterRemove.Single(d => d.GetProperty("documentId").GetGuid() == removedId).GetProperty("isRemoved").GetBoolean());
        Assert.False(documents.Single(d => d.GetProperty("documentId").GetGuid() == removedId).GetProperty("isRemoved").GetBoolean());
        Assert.Null(await host.DocumentColumnAsync(faultyId, "ErrorState"));
        Assert.DoesNotContain(documents, d => d.GetProperty("documentId").GetGuid() == deletedId);
        Assert.Equal(true, await host.DocumentColumnAsync(deletedId, "IsDeleted"));
    }

    [Fact]
    public async Task The_daily_deletion_job_deletes_a_removed_dossier_with_its_uploaded_documents()
    {
        // A separate dossier using the fixture's workflow, so deleting it leaves the shared
        // dossier untouched.
        var dossierId = (await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/dossier", new
        {
            dossier = new { dossierName = "Opruimen", applicantName = "Verzoeker", deadline = DateOnly.FromDateTime(DateTime.Today.AddMonths(1)), workflowId = host.WorkflowId }
        })).GetProperty("dossierId").GetInt32();
        var documentId = await host.UploadAsync("opruimen.txt", Encoding.UTF8.GetBytes("opruimen"), dossierId);
        await host.SendAsync(HttpMethod.Patch, "api/dossiers/v1/dossier/MarkRemoved", new { dossier = new { dossierId, virtualTenantId = host.VirtualTenantId, isRemoved = true } });
        // The planned removal date is set to yesterday directly in the database, so the job finds
        // this dossier due now.
        await ScalarAsync("UPDATE \"Dossiers\".\"Dossier\" SET \"PlannedRemovalDate\" = current_date - 1 WHERE \"Id\" = @id", dossierId); // its date has passed
        Assert.Null(await host.DocumentColumnAsync(documentId, "SystemNote")); // an upload sets none

        // The job is resolved from the API's own container and run once, directly, without
        // Hangfire scheduling.
        await host.Services.GetRequiredService<DailyDossierDeletionJob>().DoWork();

        // PostgreSQL count(*) returns bigint, so the expected values are longs.
        Assert.Equal(0L, await ScalarAsync("SELECT count(*) FROM \"Dossiers\".\"Dossier\" WHERE \"Id\" = @id", dossierId));
        Assert.Equal(0L, await ScalarAsync("SELECT count(*) FROM \"Dossiers\".\"Document\" WHERE \"Id\" = @id", documentId));
        // The document row is gone, but its statistics row is kept.
        Assert.Equal(1L, await ScalarAsync("SELECT count(*) FROM \"Dossiers\".\"DocumentStats\" WHERE \"Id\" = @id", documentId));

        Task<object?> ScalarAsync(string sql, object id) => ApiHost.ScalarAsync(host.Configuration, sql, ("id", id));
    }

    private static byte[] Zip(params (string Name, string Text)[] entries)
    {
        // leaveOpen keeps the stream readable after the archive is disposed. Disposing the archive
        // writes its central directory, so ToArray must come after the using block.
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, text) in entries)
            {
                // Each entry's writer is disposed before the next entry is made; the text is
                // written as UTF-8.
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        return stream.ToArray();
    }
}
