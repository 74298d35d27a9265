/*
 * Runs the Files module's export commands through a FilesHost and checks what they leave on disk,
 * reading workbooks, PDFs and zips back with ClosedXML, PdfSharp and System.IO.Compression. Each
 * test makes its own host and tenant with HostWithTenant and stores source files with Upload,
 * always in dossier 7. The batch tests build their request with Batch, whose name setting joins
 * prefix, index, id and file name, and expect output below the folder ExportsFolder computes.
 * Several tests send partly bad input and check that one exception reports every failure while the
 * valid work is still done.
 */
using ClosedXML.Excel;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Contracts.V1.Tenant.Command;
using Brateria.Files.Contracts.V1.Tenant.Dto;

namespace Brateria.Tests.Files;

/// <summary>
/// The export steps of the Files module: copying a batch under the export file names, the JSON
/// batch, the inventory workbook, the PDF title, compressing and the annotation's licence check.
/// </summary>
public sealed class ExportTests
{
    /// <summary>
    /// Uploads, requests and ExportsFolder all use this dossier, so the paths they build point at
    /// the same folder.
    /// </summary>
    private const int DossierId = 7;

    /// <summary>
    /// The optional configuration goes to the host; only the annotation test passes one, for its
    /// licence settings.
    /// </summary>
    private static async Task<(FilesHost Host, Guid Tenant)> HostWithTenant(IDictionary<string, string?>? configuration = null)
    {
        var host = new FilesHost(configuration: configuration);
        var tenant = Guid.NewGuid();
        // The tenant has to exist before uploads for it are accepted; FileStorageTests shows an
        // upload for an unknown tenant failing.
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = tenant } });
        return (host, tenant);
    }

    /// <summary>
    /// Returns the external id of the stored file, which the batch items use as their dictionary
    /// key to name their source.
    /// </summary>
    private static async Task<Guid> Upload(FilesHost host, Guid tenant, string fileName, byte[] content)
    {
        var id = Guid.NewGuid();
        await host.Send(new CreateOrUpdateFileUnauthorizedCommand
        {
            File = new CreateOrUpdateFileUnauthorizedRequestDto
            {
                DossierId = DossierId, FileExternalId = id, ExternalTenantId = tenant, FormFile = FilesHost.Upload(fileName, content)
            }
        });
        return id;
    }

    /// <summary>
    /// The folder the export commands are expected to write into, FilesRoot/tenant/dossier/Exports;
    /// tests compare paths and folder listings against it.
    /// </summary>
    private static string ExportsFolder(FilesHost host, Guid tenant) =>
        Path.Combine(host.Settings.FilesRoot, tenant.ToString(), DossierId.ToString(), "Exports");

    /// <summary>
    /// The setting joins the chosen parts with '-', and the Id template wraps the value as
    /// ID{value}: an item with Index 1, DossierDocumentId 11 and file name "Brief aan gemeente.pdf"
    /// becomes "WOO-1-ID11-Brief aan gemeente.pdf".
    /// </summary>
    private static CreateExportBatchCommand Batch(Guid tenant, string folderRoot, Dictionary<Guid, BatchItemDto> items) => new()
    {
        Batch = new CreateExportBatchRequestDto
        {
            DossierId = DossierId,
            FolderRoot = folderRoot,
            FileFolderName = "Origineel",
            VirtualTenantId = tenant,
            BatchItems = items,
            ExportFileNameSetting = new GetExportFileNameSettingResponseDto
            {
                Separator = '-',
                PartsMapping = FileNameParts.Prefix | FileNameParts.DocNumber | FileNameParts.Id | FileNameParts.FileName,
                TemplateMapping = new Dictionary<string, string> { ["Id"] = "ID{value}" },
                Prefix = "WOO"
            }
        }
    };

    [Fact]
    public async Task A_batch_is_copied_under_the_export_file_names_and_rejected_originals_also_go_to_outfall()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        var letter = await Upload(host, tenant, "letter.pdf", [1]);
        var scan = await Upload(host, tenant, "scan.pdf", [2]);

        // The rejected item is still copied under its export name and is copied once more into the
        // Uitval folder.
        var response = await host.Send(Batch(tenant, "Export 1", new Dictionary<Guid, BatchItemDto>
        {
            [letter] = new() { Index = 1, DossierDocumentId = 11, FileName = "Brief aan gemeente.pdf" },
            [scan] = new() { Index = 2, DossierDocumentId = 12, FileName = "scan.pdf", DocumentState = DocumentState.Rejected }
        }));

        var batchFolder = Path.Combine(ExportsFolder(host, tenant), "Export 1");
        // The response returns the batch folder, the exports folder joined with FolderRoot.
        Assert.Equal(batchFolder, response.ExportBatchPath);
        Assert.Equal(new byte[] { 1 }, await File.ReadAllBytesAsync(Path.Combine(batchFolder, "Origineel", "WOO-1-ID11-Brief aan gemeente.pdf")));
        Assert.Equal(new byte[] { 2 }, await File.ReadAllBytesAsync(Path.Combine(batchFolder, "Origineel", "WOO-2-ID12-scan.pdf")));
        // In Uitval the name is not built from the setting but from the index, ". " and the
        // original name: index 2 and "scan.pdf" give "2. scan.pdf".
        Assert.Equal(new byte[] { 2 }, await File.ReadAllBytesAsync(Path.Combine(batchFolder, "Uitval", "2. scan.pdf")));
    }

    [Fact]
    public async Task A_batch_reports_every_failing_item_at_once_and_still_copies_the_others()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        var good = await Upload(host, tenant, "good.pdf", [1]);
        var badName = await Upload(host, tenant, "bad.pdf", [2]);

        // One item has a slash in its name and one key matches no stored file; a single
        // ValidationException must carry both messages, in item order.
        var error = await Assert.ThrowsAsync<ValidationException>(() => host.Send(Batch(tenant, "Export 2", new Dictionary<Guid, BatchItemDto>
        {
            [good] = new() { Index = 1, DossierDocumentId = 1, FileName = "good.pdf" },
            [badName] = new() { Index = 2, DossierDocumentId = 2, FileName = "a/b.pdf" },
            [Guid.NewGuid()] = new() { Index = 3, DossierDocumentId = 3, FileName = "gone.pdf" }
        })));

        Assert.Equal(
            [
                "Er is een fout opgetreden tijdens het exporteren. De bestandsnaam mag de volgende tekens niet bevatten: <, >, |, :, *, ?, \\, / bestandsnaam: a/b.pdf",
                "Er is een fout opgetreden tijdens het exporteren. Het bronbestand kon niet worden gevonden, bestandsnaam: gone.pdf"
            ],
            error.Errors);
        // The valid item is still copied despite the exception, so a failing item does not stop
        // the batch.
        Assert.True(File.Exists(Path.Combine(ExportsFolder(host, tenant), "Export 2", "Origineel", "WOO-1-ID1-good.pdf")));
    }

    [Fact]
    public async Task A_batch_folder_outside_the_exports_folder_is_refused()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;

        // A FolderRoot that climbs out of the exports folder with ".." is refused.
        var error = await Assert.ThrowsAsync<ValidationException>(() => host.Send(Batch(tenant, "../../elsewhere", [])));

        Assert.Equal("Er is een fout opgetreden tijdens het exporteren. De exportmap is ongeldig.", error.Message);
        // The folder the ".." path would resolve to must not have been created.
        Assert.False(Directory.Exists(Path.Combine(host.Settings.FilesRoot, tenant.ToString(), "elsewhere")));
    }

    [Fact]
    public async Task A_json_batch_writes_one_file_per_document_number()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;

        // The second item has no DossierDocumentId, and no file is expected for it.
        var response = await host.Send(new CreateJsonBatchCommand
        {
            Batch = new CreateJsonBatchRequestDto
            {
                DossierId = DossierId, FolderRoot = "Export 3", FileFolderName = "JSON", VirtualTenantId = tenant,
                BatchItems = [new() { DossierDocumentId = 5, JsonData = "{\"a\":1}" }, new() { JsonData = "{}" }]
            }
        });

        var jsonFolder = Path.Combine(response.JsonBatchPath, "JSON");
        // Only the item with a document number produced a file, named after that number.
        Assert.Equal(["5.json"], Directory.GetFiles(jsonFolder).Select(Path.GetFileName));
        Assert.Equal("{\"a\":1}", await File.ReadAllTextAsync(Path.Combine(jsonFolder, "5.json")));
    }

    [Fact]
    public async Task The_inventory_list_is_a_workbook_with_title_headings_and_formatted_rows()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        // Local factory: every item is saved, finished and counts page numbers, varying only
        // index, name, attachment flag and page count.
        InventoryItemDto Item(int index, string fileName, bool attachment, int pages) => new()
        {
            Index = index,
            InventoryListItem = new InventoryListItemDto
            {
                FileName = fileName, IsAttachment = attachment, DocumentState = DocumentState.Saved,
                IsFinished = true, IncludePageNumbers = true, PageCountEnd = pages
            }
        };

        // ColumnMap keys are column letters, each mapping a field to the heading written above it.
        await host.Send(new CreateInventoryListCommand
        {
            Request = new CreateInventoryListRequestDto
            {
                DossierId = DossierId, FolderRoot = "Export 4", VirtualTenantId = tenant,
                Inventory = [Item(1, "a.pdf", true, 3), Item(2, "b.pdf", false, 5)],
                ColumnMap = new Dictionary<string, InventoryListColumnDefDto>
                {
                    ["A"] = new() { PropertyName = InventoryListField.Index, HeaderName = "Nr" },
                    ["B"] = new() { PropertyName = InventoryListField.FileName, HeaderName = "Bestand" },
                    ["C"] = new() { PropertyName = InventoryListField.IsAttachment, HeaderName = "Bijlage" },
                    ["D"] = new() { PropertyName = InventoryListField.DocumentState, HeaderName = "Status" },
                    ["E"] = new() { PropertyName = InventoryListField.PageStart, HeaderName = "Vanaf pagina" }
                }
            }
        });

        // The workbook's name carries a varying part after "Inventarislijst - ", so it is found by
        // pattern and must be the only match.
        var path = Assert.Single(Directory.GetFiles(Path.Combine(ExportsFolder(host, tenant), "Export 4"), "Inventarislijst - *.xlsx"));
        using var workbook = new XLWorkbook(path);
        var sheet = workbook.Worksheet("Inventarislijst");
        // Joins the first five cells of a row with '|' so one assertion compares a whole row.
        string Row(int row) => string.Join("|", Enumerable.Range(1, 5).Select(c => sheet.Cell(row, c).GetString()));
        // Row 1 holds the title, row 2 the headings, and the data starts in row 3.
        Assert.Equal("Inventarislijst", sheet.Cell("A1").GetString());
        Assert.Equal("Nr|Bestand|Bijlage|Status|Vanaf pagina", Row(2));
        // Booleans are written as "ja" or "nee" and the Saved state as "Opgeslagen".
        Assert.Equal("1|a.pdf|ja|Opgeslagen|1", Row(3));
        // Start pages add up: the first document has 3 pages and covers 1 to 3, so the second
        // starts on page 4.
        Assert.Equal("2|b.pdf|nee|Opgeslagen|4", Row(4));
    }

    [Fact]
    public async Task The_inventory_list_keeps_each_value_under_its_heading_past_column_Z()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        // Letters A to Z and then AA, 27 columns, so the last one needs a two-letter reference.
        var letters = Enumerable.Range(0, 26).Select(i => ((char)('A' + i)).ToString()).Append("AA");

        await host.Send(new CreateInventoryListCommand
        {
            Request = new CreateInventoryListRequestDto
            {
                DossierId = DossierId, FolderRoot = "Export 7", VirtualTenantId = tenant,
                Inventory = [new() { Index = 1, InventoryListItem = new InventoryListItemDto { FileName = "a.pdf" } }],
                ColumnMap = letters.ToDictionary(l => l, l => new InventoryListColumnDefDto
                {
                    PropertyName = l == "B" ? InventoryListField.FileName : InventoryListField.Index, HeaderName = "Kolom " + l
                })
            }
        });

        var path = Assert.Single(Directory.GetFiles(Path.Combine(ExportsFolder(host, tenant), "Export 7"), "Inventarislijst - *.xlsx"));
        using var workbook = new XLWorkbook(path);
        var sheet = workbook.Worksheet("Inventarislijst");
        // Column B maps to FileName and every other column to Index, so a value placed under the
        // wrong heading would show here.
        Assert.Equal(("Kolom B", "a.pdf"), (sheet.Cell("B2").GetString(), sheet.Cell("B3").GetString()));
        // Column AA, past Z, still holds the index under its own heading.
        Assert.Equal(("Kolom AA", "1"), (sheet.Cell("AA2").GetString(), sheet.Cell("AA3").GetString()));
    }

    [Fact]
    public async Task Syncing_titles_sets_the_pdf_title_and_reports_a_missing_file()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        // A minimal one-page PDF is built in memory, so the title can be read back from a real PDF
        // after the command.
        using var pdf = new MemoryStream();
        using (var document = new PdfDocument())
        {
            document.AddPage();
            // The false argument keeps the stream open after saving, so ToArray can still read it
            // below.
            document.Save(pdf, false);
        }
        var id = await Upload(host, tenant, "decision.pdf", pdf.ToArray());

        // One id is stored and the other is random; the exception is still thrown, and the stored
        // file's title is still set.
        var error = await Assert.ThrowsAsync<ValidationException>(() => host.Send(new SyncOriginalFileTitleCommand
        {
            Files = [new() { FileExternalId = id, Title = "map/Besluit 2024.pdf" }, new() { FileExternalId = Guid.NewGuid(), Title = "x" }]
        }));

        Assert.Equal("Er is een fout opgetreden tijdens het exporteren. Het bronbestand kon niet worden gevonden bij het bijwerken van de titel.", error.Message);
        var path = await host.Send(new GetFilePathByExternalIdQuery { ExternalId = id });
        using var saved = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        // The title written is the given title without its folder part and its .pdf extension.
        Assert.Equal("Besluit 2024", saved.Info.Title);
    }

    [Fact]
    public async Task Compressing_an_export_zips_its_folder_and_removes_the_folder()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        // Sets up an export folder with one file in a subfolder, the layout a batch export leaves
        // behind.
        var folder = Directory.CreateDirectory(Path.Combine(ExportsFolder(host, tenant), "Export 5", "Origineel")).FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "a.txt"), "inhoud");

        var response = await host.Send(new CompressExportCommand
        {
            Export = new CompressExportRequestDto { DossierId = DossierId, FileName = "Export 5", VirtualTenantId = tenant }
        });

        // The zip is expected beside the folder, named after it.
        var zip = Path.Combine(ExportsFolder(host, tenant), "Export 5.zip");
        // The response gives the name without .zip, IsZipParts false and the size of the zip on
        // disk.
        Assert.Equal(("Export 5", false, new FileInfo(zip).Length), (response.FileName, response.IsZipParts, response.FileSize));
        // The parent of the Origineel folder is the export folder itself, which compressing must
        // have removed.
        Assert.False(Directory.Exists(Path.GetDirectoryName(folder)));
        using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
        // Entry names are relative to the export folder and use forward slashes.
        Assert.Equal(["Origineel/a.txt"], archive.Entries.Select(e => e.FullName));
    }

    [Fact]
    public async Task Cleaning_up_an_export_removes_its_folder_zip_and_parts_and_leaves_other_exports()
    {
        var (host, tenant) = await HostWithTenant();
        using var _ = host;
        var exports = ExportsFolder(host, tenant);
        Directory.CreateDirectory(Path.Combine(exports, "Export 1", "Origineel"));
        Directory.CreateDirectory(Path.Combine(exports, "Export 11"));
        // "Export 11" starts with "Export 1", so cleanup has to match the export name exactly and
        // not by prefix; "Export 1.zip.001" is a zip part that must go as well.
        foreach (var file in new[] { "Export 1/Origineel/a.pdf", "Export 1.zip", "Export 1.zip.001", "Export 11/b.pdf", "Export 11.zip" })
            await File.WriteAllTextAsync(Path.Combine(exports, file), "inhoud");

        await host.Send(new CleanupExportCommand
        {
            CleanupCommand = new CleanupExportRequestDto { DossierId = DossierId, FileName = "Export 1", VirtualTenantId = tenant }
        });

        // Entries are sorted so the comparison does not depend on listing order; only Export 11's
        // folder and zip remain.
        Assert.Equal(["Export 11", "Export 11.zip"], Directory.GetFileSystemEntries(exports).Select(Path.GetFileName).Order());
        Assert.True(File.Exists(Path.Combine(exports, "Export 11", "b.pdf")));
    }

    [Fact]
    public async Task Annotating_stops_at_the_foxit_licence_check()
    {
        // Supplies a serial number and key for the annotation library's licence; with these values
        // its initialization fails.
        var (host, tenant) = await HostWithTenant(new Dictionary<string, string?> { ["FoxIt:SerialNumber"] = "sn", ["FoxIt:Key"] = "key" });
        using var _ = host;

        // The inventory is empty, and the command is expected to stop at initialization with an
        // InvalidOperationException.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Send(new AddAnnotationToFileCommand
        {
            DossierId = DossierId, TenantId = tenant, VirtualTenantId = tenant, FolderRoot = "Export 6", IncludePageNumbers = true,
            Inventory = new Brateria.Dossiers.Contracts.V1.Dossier.Dto.CreateInventoryResponseDto { Inventory = [] }
        }));

        Assert.StartsWith("Foxit Library Initialize Error", error.Message);
    }
}
