/*
 * Runs the upload and unpack-finalize handlers against a PostgreSQL server that the PostgresServer
 * fixture shares across the class. Each test starts its own host on that server with the
 * IsTenantHandler role. Documents are either created through CreateDocumentCommand or seeded in a
 * given state and transaction. FinalizeTransactionCommand is then sent for the top document, and
 * the rows are read back to see how the transaction left them.
 */
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Tests.Dossiers.Persistence;

namespace Brateria.Tests.Dossiers.Document;

/// <summary>
/// The upload and the end of an unpack transaction through their handlers on PostgreSQL, where the
/// document number is allocated by SQL.
/// </summary>
public sealed class DocumentUploadTests(PostgresServer server) : IClassFixture<PostgresServer>
{
    [Fact]
    public async Task Uploads_are_numbered_in_turn_and_an_unsupported_extension_is_kept_as_failed()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(server.ConnectionString, "IsTenantHandler");
        using var _ = host;

        // Each upload response carries a nullable internal id and the number the document got
        // within the dossier.
        var first = await host.Send(new CreateDocumentCommand
        {
            Document = new CreateDocumentRequestDto { DossierId = dossierId, FileName = "besluit.pdf", DocumentHash = "a1" }
        });
        // An extension the upload does not support is still stored, as a failed document.
        var second = await host.Send(new CreateDocumentCommand
        {
            Document = new CreateDocumentRequestDto { DossierId = dossierId, FileName = "export.backup", DocumentHash = "b2" }
        });

        var stored = await host.GetDocumentAsync(first.DocumentId!.Value);
        var failed = await host.GetDocumentAsync(second.DocumentId!.Value);
        // Numbers follow upload order within the dossier: the first upload gets 1 and the second
        // gets 2.
        Assert.Equal([1, 2], new[] { first.DossierDocumentId, second.DossierDocumentId });
        // The stored file name drops the extension, so besluit.pdf is kept as besluit.
        Assert.Equal("besluit", stored!.FileName);
        Assert.Equal(DocumentState.New, stored.State);
        Assert.Equal(DocumentState.Failure, failed!.ErrorState);
        // The failed document's extension is stored as .err, not as the uploaded .backup.
        Assert.Equal(".err", failed.OriginalFileExtension);
        Assert.Equal("File extension not supported", failed.SystemNote);
    }

    [Fact]
    public async Task Finalizing_an_unpack_makes_its_documents_new_and_fails_a_child_whose_name_is_too_long()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(server.ConnectionString, "IsTenantHandler");
        using var _ = host;
        var transactionId = Guid.NewGuid();
        // The archive is mid-processing in the transaction; the child below was unpacked from it
        // and waits for import.
        var zip = await host.AddDocumentAsync(dossierId, "bijlagen.zip", state: DocumentState.New, change: d =>
        {
            d.ProcessState = DocumentState.Processing;
            d.TransactionId = transactionId;
            d.OriginalFileCreatedBy = "behandelaar";
        });
        // 147 characters plus .pdf gives 151, one over the 150 limit that finalizing checks.
        var child = await host.AddDocumentAsync(dossierId, new string('b', 147) + ".pdf", state: DocumentState.New, change: d =>
        {
            d.ProcessState = DocumentState.ImportPending;
            d.TransactionId = transactionId;
            d.IsUnpacked = true;
            d.ParentDocumentId = zip.Id;
            d.RootDocumentId = zip.Id;
            d.OriginalFileCreatedBy = "afzender";
        });

        await host.Send(new FinalizeTransactionCommand
        {
            Transaction = new FinalizeTransactionRequestDto { DocumentId = zip.Id, TransactionId = transactionId }
        });

        var unpacked = await host.GetDocumentAsync(zip.Id);
        var tooLong = await host.GetDocumentAsync(child.Id);
        Assert.True(unpacked!.IsUnpacked);
        // Finalizing clears the transaction and the process state, and leaves the archive unpacked
        // and New.
        Assert.Null(unpacked.TransactionId);
        Assert.Null(unpacked.ProcessState);
        Assert.Equal(DocumentState.New, unpacked.State);
        // The over-long child is also released from the transaction, but it is marked failed with
        // a note.
        Assert.Null(tooLong!.TransactionId);
        Assert.Equal(DocumentState.Failure, tooLong.ErrorState);
        Assert.Equal("The file name is longer than 150 characters.", tooLong.SystemNote);
    }

    [Fact]
    public async Task Finalizing_a_mail_uploaded_again_removes_it_but_keeps_an_attachment_not_seen_before()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(server.ConnectionString, "IsTenantHandler");
        using var _ = host;
        var transactionId = Guid.NewGuid();
        // An earlier upload, an hour back, with the same hash as the mail that is sent again
        // below.
        await host.AddDocumentAsync(dossierId, "vraag.msg", change: d =>
        {
            d.DocumentHash = "vraag";
            d.UploadedAt = DateTime.UtcNow.AddHours(-1);
        });
        var again = await host.AddDocumentAsync(dossierId, "vraag.msg", state: DocumentState.New, change: d =>
        {
            d.DocumentHash = "vraag";
            d.ProcessState = DocumentState.Processing;
            d.TransactionId = transactionId;
        });
        var attachment = await host.AddDocumentAsync(dossierId, "bijlage.pdf", state: DocumentState.New, change: d =>
        {
            d.ProcessState = DocumentState.ImportPending;
            d.TransactionId = transactionId;
            d.IsUnpacked = true;
            d.ParentDocumentId = again.Id;
            d.RootDocumentId = again.Id;
        });

        await host.Send(new FinalizeTransactionCommand
        {
            Transaction = new FinalizeTransactionRequestDto { DocumentId = again.Id, TransactionId = transactionId }
        });

        // The newer copy of an already known mail is removed through deduplication. Its
        // attachment, whose hash was not seen before, stays.
        Assert.Equal(true, (await host.GetDocumentAsync(again.Id))!.IsRemovedWithDeduplication);
        Assert.False((await host.GetDocumentAsync(attachment.Id))!.IsRemoved);
    }
}
