/*
 * Takes uploaded documents through anonymize, validation, re-validation and the failed redirect,
 * while host.Processes records what reached the processing system. ReadyForValidationAsync replays
 * the processing system's callbacks in order: the state change, the active and metadata files,
 * then the metadata patch with one page comment. Stored state is read straight from the document
 * row with DocumentColumnAsync, and process ids returned by the API are checked against
 * host.Processes. Each test uploads its own document, so tests share the fixture's dossier but not
 * documents.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Brateria.Tests.Api.Documents;

namespace Brateria.Tests.Api.Validation;

/// <summary>
/// Jobs K and L through the API behind its licence check, on documents uploaded over the API: anonymize,
/// validate, re-validate and the failed redirect against the processing stand-in; the dossier's anonymize
/// workflow; page comments the processing system stored, per document and per dossier.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class ValidationApiTests(DocumentApiHost host) : IClassFixture<DocumentApiHost>
{
    [Fact]
    public async Task Anonymizing_sends_the_document_to_the_processing_system_and_queues_it_with_the_process_id()
    {
        var documentId = await host.UploadAsync("besluit.txt", Encoding.UTF8.GetBytes("besluit"));

        await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Anonymize", new { document = new { documentId, dossierId = host.DossierId } });

        // The Anonymize response is not read; the process id is taken from the document row and
        // looked up in the recorded processes.
        var processId = (int)(await host.DocumentColumnAsync(documentId, "ProcessId"))!;
        var sent = host.Processes.Get(processId)!;
        Assert.Equal("process", sent.ActivityName);
        Assert.Equal(host.DossierId, sent.DossierId);
        Assert.Equal(10, await host.DocumentColumnAsync(documentId, "ProcessState")); // Queued
    }

    [Fact]
    public async Task A_document_ready_for_validation_is_sent_for_reprocessing_then_re_validated_under_its_process_and_address()
    {
        var documentId = await ReadyForValidationAsync("advies.txt", "Naam weglakken");

        var validated = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Validate", new
        {
            documents = new { dossierId = host.DossierId, documentIds = new[] { documentId } }
        });
        // Validate returns a map from the document id, as text, to its process id, plus one manual
        // validation address for the whole request.
        var processId = validated.GetProperty("documentProcessIds").GetProperty(documentId.ToString()).GetInt32();
        var address = validated.GetProperty("manualValidationUrl").GetString();

        var revalidated = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document/ReValidate", new
        {
            documents = new { dossierId = host.DossierId, documentIds = new[] { documentId } }
        });

        // ReValidate keeps the process created by Validate but sends it again under the activity
        // reprocessingbulk.
        Assert.Equal("reprocessingbulk", host.Processes.Get(processId)!.ActivityName);
        Assert.Equal(4, await host.DocumentColumnAsync(documentId, "ProcessState")); // Validating
        Assert.Equal(address, await host.DocumentColumnAsync(documentId, "ManualValidationUrl"));
        Assert.Null(await host.DocumentColumnAsync(documentId, "LockedByUserId"));
        Assert.Equal([processId], revalidated.GetProperty("processIds").EnumerateArray().Select(p => p.GetInt32()));
        Assert.Equal(address, revalidated.GetProperty("manualValidationUrl").GetString());
    }

    [Fact]
    public async Task A_failed_redirect_deletes_the_group_s_processes_and_brings_the_documents_back_from_validation()
    {
        var documentId = await ReadyForValidationAsync("brief.txt", "Adres weglakken");
        // A fresh group id ties this Validate call to the later redirect, which acts on the whole
        // group.
        var groupId = Guid.NewGuid();
        var validated = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document/Validate", new
        {
            documents = new { dossierId = host.DossierId, groupId, documentIds = new[] { documentId } }
        });
        var processId = validated.GetProperty("documentProcessIds").GetProperty(documentId.ToString()).GetInt32();

        var redirected = await host.SendAsync(HttpMethod.Post, "api/dossiermanager/v1/document/RedirectToValidationFailed", new { dossierId = host.DossierId, groupId });

        Assert.Equal([processId], redirected.GetProperty("deletedProcessIds").EnumerateArray().Select(p => p.GetInt32()));
        // The process is gone from the recorded processing system, not only listed in the
        // response.
        Assert.Null(host.Processes.Get(processId));
        // Only leaving the state set by Validate is checked; the state the document returns to is
        // not fixed here.
        Assert.NotEqual(4, await host.DocumentColumnAsync(documentId, "ProcessState"));
    }

    [Fact]
    public async Task Only_documents_in_validation_are_re_validated_and_a_request_without_any_is_refused()
    {
        var documentId = await ReadyForValidationAsync("nota.txt", "Telefoonnummer");

        // ReValidate is called on a document that never went through Validate, so it has no manual
        // validation address.
        using var refused = await host.SendRawAsync(HttpMethod.Post, "api/dossiermanager/v1/document/ReValidate", new
        {
            documents = new { dossierId = host.DossierId, documentIds = new[] { documentId } }
        });

        // The refusal comes back as a 500 whose text names the missing address.
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("Manual validation Url not set", await refused.Content.ReadAsStringAsync());
        Assert.Equal(3, await host.DocumentColumnAsync(documentId, "State")); // still ValidationReady
    }

    [Fact]
    public async Task The_dossier_s_anonymize_workflow_is_the_tenant_workflow_it_was_made_with()
    {
        // These are all anonymize workflows of the virtual tenant; the dossier's workflow must be
        // one of them.
        var workflows = await host.SendAsync(HttpMethod.Get, "api/settings/v1/workflow/anonymize?tenantId=" + host.VirtualTenantId);

        var workflow = await host.SendAsync(HttpMethod.Get,
            $"api/dossiermanager/v1/setting/WorkflowAnomymize?dossierId={host.DossierId}&tenantId={host.VirtualTenantId}");

        var made = workflows.EnumerateArray().Single(w => w.GetProperty("id").GetGuid() == workflow.GetProperty("id").GetGuid());
        Assert.Equal(made.GetProperty("name").GetString(), workflow.GetProperty("name").GetString());
        Assert.Equal(2, workflow.GetProperty("workflowId").GetInt32());
    }

    [Fact]
    public async Task Page_comments_the_processing_system_stored_are_listed_for_the_document_and_for_the_dossier()
    {
        // Page 2 is passed so that the stored page number can be told apart from the default of 1.
        var documentId = await ReadyForValidationAsync("opmerkingen.txt", "BSN op pagina 2", page: 2);

        var forDocument = await host.SendAsync(HttpMethod.Get,
            $"api/dossiers/v1/DocumentComment?dossierId={host.DossierId}&documentId={documentId}&pageNumber=0&pageSize=10");
        var forDossier = await host.SendAsync(HttpMethod.Get,
            $"api/dossiers/v1/DocumentComment?dossierId={host.DossierId}&pageNumber=0&pageSize=100");

        var comment = Assert.Single(Comments(forDocument));
        Assert.Equal("BSN op pagina 2", comment.GetProperty("commentText").GetString());
        Assert.Equal(2, comment.GetProperty("pageNumber").GetInt32());
        // The dossier-wide list may hold other tests' comments, so only containment is checked.
        Assert.Contains(Comments(forDossier), c => c.GetProperty("commentText").GetString() == "BSN op pagina 2");
    }

    /// <summary>The processing system's metadata arrives as an archive the API extracts.</summary>
    private static byte[] Metadata()
    {
        using var stream = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed; the block must
        // close first so the archive is completed before ToArray.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            using var writer = new StreamWriter(zip.CreateEntry("metadata.json").Open());
            writer.Write("{\"pages\":2}");
        }

        return stream.ToArray();
    }

    /// <summary>
    /// Like DocumentIds, this takes the first array-valued property of the result.
    /// </summary>
    private static IEnumerable<JsonElement> Comments(JsonElement result) =>
        result.EnumerateObject().First(p => p.Value.ValueKind == JsonValueKind.Array).Value.EnumerateArray();

    /// <summary>
    /// An upload taken through the processing system's callbacks as it reports them: processing, its
    /// active and metadata files, then ready for validation with one page comment.
    /// </summary>
    private async Task<Guid> ReadyForValidationAsync(string fileName, string comment, int page = 1)
    {
        var documentId = await host.UploadAsync(fileName, Encoding.UTF8.GetBytes(fileName));
        // Each callback is sent as the processing system, and its response passes through
        // DocumentApiHost.ReadAsync before the next step is sent.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/State",
            new { document = new { documentId, state = 2 } }));
        foreach (var fileType in new[] { "2", "3" }) // ActiveProcessFile, ProcessMetadata
        {
            // Type 3 carries the zipped metadata as metadata.zip and type 2 carries the file
            // name's bytes as verwerkt.pdf, under the form fields FileType, DossierId, DocumentId,
            // ExternalTenantId and File.
            await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Post, "api/dossiermanager/v1/document/file", new MultipartFormDataContent
            {
                { new StringContent(fileType), "FileType" },
                { new StringContent(host.DossierId.ToString(CultureInfo.InvariantCulture)), "DossierId" },
                { new StringContent(documentId.ToString()), "DocumentId" },
                { new StringContent(host.VirtualTenantId.ToString()), "ExternalTenantId" },
                { new ByteArrayContent(fileType == "3" ? Metadata() : Encoding.UTF8.GetBytes(fileName)) { Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") } }, "File", fileType == "3" ? "metadata.zip" : "verwerkt.pdf" }
            }));
        }

        // The final callback sets documentState 3 with a two-page range and the single page
        // comment that the comment test reads back.
        await DocumentApiHost.ReadAsync(await host.SendAsProcessingSystemAsync(HttpMethod.Patch, "api/dossiers/v1/document/Metadata", new
        {
            documentMetadata = new
            {
                documentId, dossierId = host.DossierId, externalTenantId = host.VirtualTenantId, documentState = 3, calleeAction = 0,
                pageCountStart = 1, pageCountEnd = 2, isPublic = true,
                pageComments = new[] { new { commentId = Guid.NewGuid(), commentText = comment, timeStamp = DateTime.UtcNow, pageNumber = page, creator = "validator" } }
            }
        }));
        return documentId;
    }
}
