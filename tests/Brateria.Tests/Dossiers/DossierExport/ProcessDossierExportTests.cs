/*
 * Runs one dossier export end to end and checks the zip it produces. The test adds three
 * documents, each in a different state and each with its own stored files, to the host's dossier.
 * It requests an export that includes original and anonymized files. It then processes that export
 * and reads it back. All three commands go through `host.Send` in that order and share the
 * `ExportId` returned by the request. The final checks open the zip on disk and compare its
 * entries and size with what the query reports.
 */
using System.IO.Compression;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using DocumentState = Brateria.Dossiers.Domain.Enums.DocumentState;
using FileType = Brateria.Dossiers.Domain.Enums.FileType;

namespace Brateria.Tests.Dossiers.DossierExports;

/// <summary>
/// Job N end to end over the Dossiers and Files modules: a requested export is processed into a
/// zip of its batch folders and the export reads as completed with that zip.
/// </summary>
public sealed class ProcessDossierExportTests
{
    [Fact]
    public async Task A_processed_export_is_a_zip_of_the_originals_and_of_the_finished_anonymized_files_and_leaves_out_a_saved_one()
    {
        using var host = await ExportHost.StartAsync();
        // This is the only document whose `FinalAnonymized` content may appear in the zip, as the
        // check on the single `Geanonimiseerd/` entry shows.
        var finished = await host.AddDocumentAsync("besluit.pdf", DocumentState.Anonymized,
            (FileType.OriginalFile, "origineel besluit"u8.ToArray()), (FileType.FinalAnonymized, "gelakt besluit"u8.ToArray()));
        // The validating document also has a `FinalAnonymized` file, but the zip has only one
        // anonymized entry and it holds the finished document's text, so this file is not
        // exported.
        var validating = await host.AddDocumentAsync("mail.pdf", DocumentState.Validating,
            (FileType.OriginalFile, "originele mail"u8.ToArray()), (FileType.FinalAnonymized, "half gelakte mail"u8.ToArray()));
        // A document saved halfway through its validation carries its process file.
        var saved = await host.AddDocumentAsync("bijlage.pdf", DocumentState.Saved,
            (FileType.OriginalFile, "originele bijlage"u8.ToArray()), (FileType.ActiveProcessFile, "deels gelakte bijlage"u8.ToArray()));

        // The request is sent with its requested notification turned off, and processing is then
        // started by the explicit process command below.
        var requested = await host.Send(new RequestDossierExportCommand
        {
            Export = new DossierExportRequestDto
            {
                DossierId = host.DossierId, IncludeOriginalFiles = true, IncludeAnonymizedFiles = true, IncludeIntermediateFiles = false,
                IncludeInventoryList = false, SelectedDocuments = [finished.Id, validating.Id, saved.Id],
                ColumnMap = new() { ["A"] = new DossierExportColumnDefinitionDto { HeaderName = "Bestandsnaam", PropertyName = DossierExportInventoryListField.FileName } }
            },
            PublishRequestedNotification = false
        });
        var processed = await host.Send(new ProcessDossierExportCommand { ExportId = requested.ExportId });
        var export = await host.Send(new GetDossierExportQuery { ExportId = requested.ExportId });

        Assert.Equal(DossierExportStatus.Completed, export.Status);
        Assert.Equal(processed.FileName, export.FileName);
        // The zip is named after the export's `FileName` plus `.zip` in the host's exports folder,
        // and the reported `FileSize` must equal its length in bytes.
        var zip = Path.Combine(host.ExportsFolder, export.FileName + ".zip");
        Assert.Equal(new FileInfo(zip).Length, export.FileSize);
        using var archive = ZipFile.OpenRead(zip);
        // Folder entries end in '/', so they are dropped and only file entries are counted: two
        // originals and one anonymized file among three documents.
        var entries = archive.Entries.Select(e => e.FullName).Where(n => !n.EndsWith('/')).Order().ToList();
        Assert.Equal(3, entries.Count);
        Assert.Equal(2, entries.Count(n => n.StartsWith("Origineel/")));
        var anonymized = Assert.Single(entries, n => n.StartsWith("Geanonimiseerd/"));
        using var reader = new StreamReader(archive.GetEntry(anonymized)!.Open());
        Assert.Equal("gelakt besluit", await reader.ReadToEndAsync());
    }
}
