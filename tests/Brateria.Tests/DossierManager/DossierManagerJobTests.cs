/*
 * Runs the dossier manager's commands and background jobs end to end on a DossierManagerHost
 * started from the shared DossierManagerServers fixture. Results are checked through the Dossiers
 * repositories, the host's stored files and scheduled jobs, and the processes the servers fixture
 * records. Most tests first create a dossier through CreateDossierAsync, which needs an anonymize
 * workflow registered on the host under the request's WorkflowId. They then upload through
 * UploadAsync and read each document back by the id it returns. Each test starts and disposes its
 * own host, but servers is shared by the whole class, so process checks filter by document id.
 */
using System.Security.Cryptography;
using System.Text;
using FluentValidation;
using Hangfire.States;
using Brateria.DossierManager.BackgroundJobs;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Enums;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using DomainFileType = Brateria.Dossiers.Domain.Enums.FileType;

namespace Brateria.Tests.DossierManager;

/// <summary>
/// The orchestration jobs through the module's own handlers over the Dossiers module: create a
/// dossier (job C), upload a document (job F), the processing system's child-document callback
/// (job G), the rehash scheduling, and the upload request rules.
/// </summary>
public sealed class DossierManagerJobTests(DossierManagerServers servers) : IClassFixture<DossierManagerServers>
{
    /// <summary>
    /// Starts a fresh host and creates one dossier on it; the caller owns the returned host and
    /// disposes it, which the tests do with a using declaration on the tuple's host.
    /// </summary>
    private async Task<(DossierManagerHost Host, int DossierId)> StartWithDossierAsync() =>
        await CreateDossierAsync(await DossierManagerHost.StartAsync(servers));

    /// <summary>
    /// Registers an anonymize workflow under a new id before sending the create command, because
    /// the command refers to it by WorkflowId; each call gets its own random CaseId, so one host
    /// can take several dossiers this way.
    /// </summary>
    private static async Task<(DossierManagerHost Host, int DossierId)> CreateDossierAsync(DossierManagerHost host)
    {
        var workflowId = Guid.NewGuid();
        host.AnonymizeWorkflows[workflowId] = new GetAnonymizeWorkflowResponseDto { Id = workflowId, ProjectId = 1, WorkflowId = 2, AccountId = 3 };
        var created = await host.Send(new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto
            {
                DossierName = "Wob-verzoek", ApplicantName = "Aanvrager", CaseId = "Z-" + Guid.NewGuid().ToString("N"),
                Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30), WorkflowId = workflowId
            }
        });
        // DossierId is nullable on the response; reading Value throws at once if the create
        // returned no id, instead of failing later on a missing dossier.
        return (host, created.DossierId!.Value);
    }

    /// <summary>
    /// Sends the upload command with a form file built by DossierManagerHost.Upload and returns the
    /// new document's id, unwrapped the same way so a missing id throws here.
    /// </summary>
    private static async Task<Guid> UploadAsync(DossierManagerHost host, int dossierId, string fileName, string content)
    {
        var response = await host.Send(new CreateDocumentCommand
        {
            Document = new CreateDocumentRequestDto { DossierId = dossierId, FormFile = DossierManagerHost.Upload(fileName, content) }
        });
        return response.DocumentId!.Value;
    }

    [Fact]
    public async Task Create_dossier_takes_its_process_ids_from_the_tenants_workflows_and_deduplication_from_the_tenant()
    {
        using var host = await DossierManagerHost.StartAsync(servers);
        // Turning on the tenant's Deduplicate flag lets the last assert show it is copied onto the
        // dossier.
        host.VirtualTenant!.Deduplicate = true;
        var anonymize = Guid.NewGuid();
        var export = Guid.NewGuid();
        // The anonymize and export workflows get distinct id triples (11, 12, 13 and 31, 32, 33),
        // so each assert can tell which workflow filled which dossier columns.
        host.AnonymizeWorkflows[anonymize] = new GetAnonymizeWorkflowResponseDto { Id = anonymize, ProjectId = 11, WorkflowId = 12, AccountId = 13 };
        host.ExportWorkflows[export] = new GetExportWorkflowResponseDto { Id = export, ProjectId = 31, WorkflowId = 32, AccountId = 33 };

        var created = await host.Send(new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto
            {
                DossierName = "Wob-verzoek", ApplicantName = "Aanvrager", CaseId = "Z-" + Guid.NewGuid().ToString("N"),
                Deadline = new DateOnly(2027, 3, 1), WorkflowId = anonymize, ExportWorkflowId = export
            }
        });

        // Reads the stored entity through the Dossiers repository rather than the command's
        // response, so the asserts check what was persisted.
        var dossier = await host.Use<IDossierRepository, Brateria.Dossiers.Domain.Entities.Dossier>(r => r.GetByDossierId(created.DossierId!.Value));
        Assert.Equal(("Wob-verzoek", "Aanvrager", new DateOnly(2027, 3, 1)), (dossier.Name, dossier.ApplicantName, dossier.Deadline));
        Assert.Equal((11, 12, 13), (dossier.ProjectId, dossier.WorkflowId, dossier.AccountId));
        Assert.Equal((31, 32, 33), (dossier.ExportProjectId, dossier.ExportWorkflowId, dossier.ExportAccountId));
        Assert.True(dossier.Deduplicate);
    }

    [Fact]
    public async Task Create_dossier_for_a_tenant_the_users_module_does_not_know_creates_nothing()
    {
        using var host = await DossierManagerHost.StartAsync(servers);
        // With no virtual tenant on the host the create is expected to throw KeyNotFoundException.
        host.VirtualTenant = null;
        var anonymize = Guid.NewGuid();
        host.AnonymizeWorkflows[anonymize] = new GetAnonymizeWorkflowResponseDto { Id = anonymize, ProjectId = 1, WorkflowId = 2, AccountId = 3 };

        await Assert.ThrowsAsync<KeyNotFoundException>(() => host.Send(new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto { DossierName = "Wob-verzoek", ApplicantName = "Aanvrager", CaseId = "Z-" + Guid.NewGuid().ToString("N"), WorkflowId = anonymize }
        }));

        // Counts the tenant's dossiers with empty search and filter arguments; zero shows the
        // failed create wrote nothing before it threw.
        var count = await host.Use<IDossierRepository, int>(r => r.CountAllFilteredDossiersAsync(host.TenantExternalId, "", [], []));
        Assert.Equal(0, count);
    }

    [Fact]
    public async Task Upload_stores_the_document_and_its_file_and_hands_it_to_the_processing_system_to_unpack()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;

        var documentId = await UploadAsync(host, dossierId, "besluit.pdf", "inhoud van het besluit");

        var document = await host.GetDocumentAsync(documentId);
        // The stored FileName has no extension: besluit.pdf is kept as besluit.
        Assert.Equal("besluit", document.FileName);
        // The hash must be the hex SHA-256 of the uploaded text's UTF-8 bytes; case is ignored
        // because Convert.ToHexString gives upper case.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("inhoud van het besluit"))),
            document.DocumentHash, ignoreCase: true);
        // A successful hand-off leaves the document Queued with a TransactionId, which must match
        // the one sent to the processing system below.
        Assert.Equal(DocumentState.Queued, document.ProcessState);
        Assert.NotNull(document.TransactionId);
        var original = document.Files.Single(f => f.FileType == DomainFileType.OriginalFile);
        Assert.Equal("inhoud van het besluit", host.Files[original.Id].Content);

        // servers is shared by every test of the class, so the recorded process is picked by this
        // document's id; Assert.Single also proves the upload started exactly one process.
        var process = Assert.Single(servers.Processes, p => p.DossierDocumentId == documentId);
        // These project, account and flow ids differ from the dossier's anonymize workflow ids (1,
        // 2, 3), so they do not come from that workflow; note the tuple order ProjectId,
        // AccountId, FlowId.
        Assert.Equal((21, 23, 22), (process.ProjectId, process.AccountId, process.FlowId));
        var sent = Assert.IsType<CreateProcessRequestDto>(process.Request);
        // The processing system is given the path of the stored original file.
        Assert.Equal(host.Files[original.Id].Path, sent.FilePath);
        Assert.Equal((document.TransactionId, host.TenantExternalId), (sent.TransactionId, sent.VirtualTenantId));
    }

    [Fact]
    public async Task Upload_the_processing_system_refuses_marks_the_document_failed_with_the_reason_and_fails()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;
        // The tenant's unpack workflow names no project, which the processing system requires.
        host.UnpackWorkflow.ProjectId = null;

        // Any exception type is accepted; only its message matters, as it must equal the
        // document's SystemNote.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => UploadAsync(host, dossierId, "bijlage.pdf", "bijlage"));

        // The document row exists despite the throw, so it is saved before the hand-off is tried
        // and then marked as failed.
        var document = Assert.Single(await host.GetDocumentsAsync(dossierId));
        Assert.Equal(DocumentState.Failure, document.ErrorState);
        Assert.Equal(error.Message, document.SystemNote);
        // No process is recorded for the refused document.
        Assert.DoesNotContain(servers.Processes, p => p.DossierDocumentId == document.Id);
    }

    [Fact]
    public async Task An_upload_request_with_an_empty_file_fails_on_the_file_without_looking_up_the_dossier()
    {
        var (host, _) = await StartWithDossierAsync();
        using var __ = host;
        // A zero-length form file with no content type; Headers is set because FormFile reads
        // ContentType from its headers.
        var empty = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(), 0, 0, "file", "leeg.pdf") { Headers = new Microsoft.AspNetCore.Http.HeaderDictionary() };

        // Only the validator runs, resolved from the host's provider, so no handler is reached;
        // DossierId is int.MaxValue, which no dossier on this host has.
        var result = await host.With(p => ((IValidator<CreateDocumentCommand>)p.GetService(typeof(IValidator<CreateDocumentCommand>))!)
            .ValidateAsync(new CreateDocumentCommand { Document = new CreateDocumentRequestDto { DossierId = int.MaxValue, FormFile = empty } }));

        // Property names are cut to their last segment and sorted, so there must be exactly one
        // error each for ContentType and Length and none for the dossier.
        Assert.Equal(["ContentType", "Length"], result.Errors.Select(e => e.PropertyName.Split('.').Last()).Order());
    }

    [Fact]
    public async Task A_packed_child_from_the_processing_system_is_stored_under_its_parent_as_new_with_its_file()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;
        var parentId = await UploadAsync(host, dossierId, "archief.zip", "zip");
        var parent = await host.GetDocumentAsync(parentId);

        // Sent as the processing system's callback would be: Source ChildDocument, the parent's
        // TransactionId, the tenant's external id, and IsUnpacked false for a packed archive.
        var response = await host.Send(new Brateria.DossierManager.Contracts.V1.Document.Command.CreateChildDocumentCommand
        {
            Document = new Brateria.DossierManager.Contracts.V1.Document.Dto.CreateChildDocumentRequestDto
            {
                Source = Source.ChildDocument, DossierId = dossierId, ParentId = parentId, VirtualTenantId = host.TenantExternalId,
                TransactionId = parent.TransactionId, IsUnpacked = false, OriginalFileCreatedBy = "afzender",
                FormFile = DossierManagerHost.Upload("bijlagen.zip", "ingepakt")
            }
        });

        var child = await host.GetDocumentAsync(response.Id!.Value);
        // The child points at its parent, is in state New and keeps the sender given as
        // OriginalFileCreatedBy.
        Assert.Equal((parentId, DocumentState.New, "afzender"), (child.ParentDocumentId, child.State, child.OriginalFileCreatedBy));
        var stored = host.Files[child.Files.Single(f => f.FileType == DomainFileType.OriginalFile).Id];
        // The stored file is tagged with the tenant's external id taken from the request.
        Assert.Equal(("ingepakt", host.TenantExternalId), (stored.Content, stored.ExternalTenantId));
    }

    [Fact]
    public async Task A_new_version_of_an_active_e_mail_document_replaces_its_hash_by_the_message_id_and_is_stored_as_its_process_file()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;
        var documentId = await UploadAsync(host, dossierId, "bericht.msg", "bericht");

        // Source ActiveDocument with ParentId set to an existing document makes this a new version
        // of that document, so the response returns the same id rather than a new one.
        var response = await host.Send(new Brateria.DossierManager.Contracts.V1.Document.Command.CreateChildDocumentCommand
        {
            Document = new Brateria.DossierManager.Contracts.V1.Document.Dto.CreateChildDocumentRequestDto
            {
                Source = Source.ActiveDocument, DossierId = dossierId, ParentId = documentId, VirtualTenantId = host.TenantExternalId,
                FormFile = DossierManagerHost.Upload("Re onderwerp.pdf", "omgezet bericht"),
                EmailHeaders = new EmailHeaderDto
                {
                    MessageId = "<abc@gemeente.nl>", InReplyTo = "<xyz@gemeente.nl>", From = "a@gemeente.nl", To = "b@gemeente.nl",
                    Subject = "Re: onderwerp", TimeStamp = new DateTime(2026, 1, 5, 9, 30, 0, DateTimeKind.Utc)
                }
            }
        });

        Assert.Equal(documentId, response.Id);
        var document = await host.GetDocumentAsync(documentId);
        // The hash becomes the message id without its angle brackets, and the file name becomes
        // the upload's name without its extension.
        Assert.Equal(("abc@gemeente.nl", "Re onderwerp"), (document.DocumentHash, document.FileName));
        // The uploaded file is stored on the existing document as its ActiveProcessFile.
        var processFile = document.Files.Single(f => f.FileType == DomainFileType.ActiveProcessFile);
        Assert.Equal("omgezet bericht", host.Files[processFile.Id].Content);
    }

    [Fact]
    public async Task Download_gives_the_stored_file_under_the_documents_name()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;
        var documentId = await UploadAsync(host, dossierId, "besluit.pdf", "inhoud van het besluit");

        // FileType here is the contracts enum, separate from the domain enum aliased as
        // DomainFileType.
        var file = await host.Send(new GetDocumentFileQuery { DocumentId = documentId, FileType = Brateria.DossierManager.Contracts.V1.Document.Enums.FileType.OriginalFile });

        // The download name carries the extension again, although the document stores besluit
        // without it.
        Assert.Equal("besluit.pdf", file.FileName);
        using var reader = new StreamReader(file.FileContent);
        Assert.Equal("inhoud van het besluit", await reader.ReadToEndAsync());
    }

    [Fact]
    public async Task The_nightly_deletion_job_deletes_the_removed_dossiers_whose_removal_date_has_come_and_keeps_the_others()
    {
        var (host, due) = await StartWithDossierAsync();
        using var _ = host;
        // A second dossier on the same host; the discarded host is the same instance already
        // disposed by the using above.
        var (_, later) = await CreateDossierAsync(host);
        // One removal date is yesterday and one a week ahead, both counted from DateTime.Today,
        // the local date.
        await host.MarkRemovedAsync(due, DateOnly.FromDateTime(DateTime.Today).AddDays(-1));
        await host.MarkRemovedAsync(later, DateOnly.FromDateTime(DateTime.Today).AddDays(7));

        await host.With(async p =>
        {
            // ActivatorUtilities builds the job from the host's provider, so its constructor
            // dependencies come from the module's registrations; the lambda returns true because
            // With expects a value.
            await Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<DailyDossierDeletionJob>(p).DoWork();
            return true;
        });

        // After the job the due dossier is no longer among those to delete today, FindDossierAsync
        // no longer finds it, and the later dossier is still there.
        var left = await host.Use<IDossierRepository, IReadOnlyCollection<Brateria.Dossiers.Domain.Entities.Dossier>>(r => r.GetDossiersToDeleteToday());
        Assert.DoesNotContain(left, d => d.Id == due);
        Assert.NotNull(await host.FindDossierAsync(later));
        Assert.Null(await host.FindDossierAsync(due));
    }

    [Fact]
    public async Task The_rehash_job_gives_each_document_the_sha256_of_its_stored_file_and_leaves_e_mails_as_they_are()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;
        var pdf = await UploadAsync(host, dossierId, "besluit.pdf", "inhoud van het besluit");
        var mail = await UploadAsync(host, dossierId, "bericht.msg", "bericht");
        // Both hashes are overwritten with the same value so the job's change can be told apart
        // from what the upload stored.
        foreach (var id in new[] { pdf, mail })
        {
            await host.Use<IDocumentRepository, bool>(async r =>
            {
                await r.UpdateDocumentHash(id, "oude-hash", dossierId);
                return true;
            });
        }

        await host.With(async p =>
        {
            // Runs the rehash job directly for this dossier, without the scheduling that the next
            // test checks.
            await Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<ShaConverterJob>(p).ExecuteAsync(dossierId, CancellationToken.None);
            return true;
        });

        // The PDF's hash is once more the SHA-256 of its stored content, while the .msg document
        // keeps oude-hash.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("inhoud van het besluit"))),
            (await host.GetDocumentAsync(pdf)).DocumentHash, ignoreCase: true);
        Assert.Equal("oude-hash", (await host.GetDocumentAsync(mail)).DocumentHash);
    }

    [Fact]
    public async Task Rehash_schedules_one_background_job_for_a_dossier_and_none_once_it_is_marked_rehashed()
    {
        var (host, dossierId) = await StartWithDossierAsync();
        using var _ = host;

        // Sent twice: the second command must schedule nothing, because the first marks the
        // dossier rehashed.
        await host.Send(new ReHashDocumentsCommand { DossierId = new ReHashDocumentsRequestDto { DossierId = dossierId } });
        await host.Send(new ReHashDocumentsCommand { DossierId = new ReHashDocumentsRequestDto { DossierId = dossierId } });

        // host.Jobs records each created job with its state; there must be exactly one, enqueued,
        // for ShaConverterJob.ExecuteAsync with the dossier id as its first argument.
        var (job, state) = Assert.Single(host.Jobs);
        Assert.IsType<EnqueuedState>(state);
        Assert.Equal((typeof(ShaConverterJob), nameof(ShaConverterJob.ExecuteAsync)), (job.Type, job.Method.Name));
        Assert.Equal(dossierId, job.Args[0]);
        // The rehashed flag is already set although no job has run in this test, so scheduling
        // itself sets it.
        Assert.True(await host.Use<IDossierRepository, bool>(r => r.GetDossierRehashedState(dossierId)));
    }
}
