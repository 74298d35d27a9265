/*
 * Checks the export lifecycle end to end through the host's MediatR sender. A request command
 * records an export, and queries read it back as the API, the processing step and the download
 * each see it. Published started, completed and failed notifications then move its status. Two
 * further tests resolve the batch creator directly and feed it hand-built inventory items, to see
 * which files land in each file-type batch. `Item` builds those inventory items, and `Publish`
 * sends notifications through an `IPublisher` taken from a fresh scope. Each test starts its own
 * host and disposes it when the test ends.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using BatchItemDto = Brateria.Files.Contracts.V1.File.Dto.BatchItemDto;
using Brateria.Tests.Dossiers.Document;
using DossierState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;
using FilesState = Brateria.Files.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Tests.Dossiers.DossierExports;

/// <summary>
/// Job N on the dossier side: an export request is recorded, followed through its notifications and
/// read back by the API, the processing and the download; then the rules on which files go into
/// the batches.
/// </summary>
public sealed class DossierExportJobTests
{
    [Fact]
    public async Task An_export_is_queued_started_completed_and_read_back_for_processing_and_download()
    {
        // Every test gets its own host and dossier, and `using var _` disposes the host when the
        // test method returns.
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");

        // `PublishRequestedNotification` is false and the test drives the status itself by
        // publishing the notifications below, so the first query right after is expected to still
        // report `Queued`.
        var requested = await host.Send(new RequestDossierExportCommand
        {
            Export = new DossierExportRequestDto
            {
                DossierId = dossierId, IncludeAnonymizedFiles = true, IncludeInventoryList = true,
                SelectedDocuments = [document.Id], AnnotationPosition = DossierExportAnnotationPosition.TopLeft,
                ColumnMap = Columns
            },
            PublishRequestedNotification = false
        });
        // Both reads happen before any notification is published, so they show the state the
        // request command alone leaves behind.
        var queued = await host.Send(new GetDossierExportQuery { ExportId = requested.ExportId });
        var processing = await host.Send(new GetDossierExportProcessingQuery { ExportId = requested.ExportId });

        var startedAt = DateTime.UtcNow;
        // After the started notification the general query is expected to report `InProgress`.
        await Publish(host, new DossierExportStartedNotification { ExportId = requested.ExportId, StartedAt = startedAt });
        var started = await host.Send(new GetDossierExportQuery { ExportId = requested.ExportId });
        // The completed notification carries the file name, download path and size that the
        // completed query and the file-access query are expected to return unchanged.
        await Publish(host, new DossierExportCompletedNotification
        {
            ExportId = requested.ExportId, FileName = "Dossier Wob.zip", DownloadPath = "exports/1/Dossier Wob.zip",
            FileSize = 2048, CompletedAt = DateTime.UtcNow
        });
        var completed = await host.Send(new GetDossierExportQuery { ExportId = requested.ExportId });
        var access = await host.Send(new GetDossierExportFileAccessQuery { ExportId = requested.ExportId });

        // The statuses traced in order are `Queued` after the request, `InProgress` after the
        // started notification and `Completed` after the completed notification.
        Assert.Equal(DossierExportStatus.Queued, queued.Status);
        Assert.Equal(dossierId, queued.DossierId);
        Assert.Equal([document.Id], processing.SelectedDocuments);
        Assert.True(processing.IncludeAnonymizedFiles);
        // The request never sets `IncludeOriginalFiles`, so the processing view reports its
        // default of false.
        Assert.False(processing.IncludeOriginalFiles);
        Assert.Equal(host.TenantExternalId, processing.TenantExternalId);
        // `Columns` maps key "A" to the file-name field, and the processing view is expected to
        // return the map under the same key.
        Assert.Equal(DossierExportInventoryListField.FileName, processing.ColumnMap["A"].PropertyName);
        Assert.Equal(DossierExportStatus.InProgress, started.Status);
        Assert.Equal(DossierExportStatus.Completed, completed.Status);
        Assert.Equal("Dossier Wob.zip", completed.FileName);
        Assert.Equal(2048, completed.FileSize);
        Assert.Equal("exports/1/Dossier Wob.zip", access.DownloadPath);
        Assert.Equal(host.TenantExternalId, access.TenantExternalId);
    }

    [Fact]
    public async Task A_failed_export_shows_each_distinct_error_line_once()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var requested = await host.Send(new RequestDossierExportCommand
        {
            Export = new DossierExportRequestDto { DossierId = dossierId, ColumnMap = Columns }, PublishRequestedNotification = false
        });

        // The message has four lines: two distinct ones, an empty line and a repeat of the first.
        // The expected `ErrorMessages` keep the two distinct lines once each in first-seen order,
        // with the blank line dropped.
        await Publish(host, new DossierExportFailedNotification
        {
            ExportId = requested.ExportId, FailedAt = DateTime.UtcNow,
            ErrorMessage = "Bestandsnaam ontbreekt.\nBronbestand niet gevonden.\n\nBestandsnaam ontbreekt."
        });
        var failed = await host.Send(new GetDossierExportQuery { ExportId = requested.ExportId });

        Assert.Equal(DossierExportStatus.Failed, failed.Status);
        Assert.Equal(["Bestandsnaam ontbreekt.", "Bronbestand niet gevonden."], failed.ErrorMessages);
    }

    [Fact]
    public async Task Anonymized_files_go_into_the_batch_only_for_finished_documents_and_deduplicated_ones_never()
    {
        // Only the creator is exercised here, so the host's dossier id is discarded.
        var (host, _) = await DocumentHost.StartAsync();
        using var __ = host;
        // Four items cover the cases. The items are 1 anonymized, 2 locked, 3 still validating,
        // and 4 anonymized but flagged as removed by deduplication.
        var finished = Item(1, DossierState.Anonymized);
        var locked = Item(2, DossierState.Locked);
        var inProgress = Item(3, DossierState.Validating);
        var deduplicated = Item(4, DossierState.Anonymized, item => item.InventoryListItem.IsRemovedWithDeduplication = true);

        // The creator is resolved from a scope by its full generic interface. `CreateAsync`'s
        // result goes through `AsTask` because `Use` expects a `Task`.
        var batches = await host.Use<ICreator<CreateInventoryResponseDto, Dictionary<FileType, Dictionary<Guid, BatchItemDto>>>,
            Dictionary<FileType, Dictionary<Guid, BatchItemDto>>>(c => c.CreateAsync(new CreateInventoryResponseDto
        {
            Inventory = [finished, locked, inProgress, deduplicated], TenantId = host.TenantExternalId
        }).AsTask());

        // Values are ordered by `Index` because enumeration order of a `Guid`-keyed dictionary is
        // not something to assert on.
        var anonymized = batches[FileType.AnonymizedDocument].Values.OrderBy(b => b.Index).ToList();
        var originals = batches[FileType.OriginalDocument].Values.OrderBy(b => b.Index).ToList();
        // The anonymized batch holds items 1 and 2, the anonymized and locked ones. Item 3 is left
        // out because it is still validating, and item 4 because it was deduplicated.
        Assert.Equal([1, 2], anonymized.Select(b => b.Index!.Value));
        Assert.Equal([FilesState.Anonymized, FilesState.Locked], anonymized.Select(b => b.DocumentState!.Value));
        // The original batch holds every item except the deduplicated one, whatever its state, so
        // the expected indexes are 1, 2 and 3.
        Assert.Equal([1, 2, 3], originals.Select(b => b.Index!.Value));
        // States cross from the Dossiers enum to the Files enum by name, so the validating item
        // arrives as `FilesState.Validating`.
        Assert.Equal(FilesState.Validating, originals[2].DocumentState);
        // The dictionary is indexed directly, so the `Completion` key must be present even when it
        // holds no entries.
        Assert.Empty(batches[FileType.Completion]);
    }

    [Fact]
    public async Task An_inventory_entry_without_its_list_item_is_left_out_of_the_batches()
    {
        var (host, _) = await DocumentHost.StartAsync();
        using var __ = host;
        // `null!` removes the list item after `Item` has built it, to check that the creator skips
        // such an entry rather than failing.
        var bare = Item(2, DossierState.Anonymized, item => item.InventoryListItem = null!);

        var batches = await host.Use<ICreator<CreateInventoryResponseDto, Dictionary<FileType, Dictionary<Guid, BatchItemDto>>>,
            Dictionary<FileType, Dictionary<Guid, BatchItemDto>>>(c => c.CreateAsync(new CreateInventoryResponseDto
        {
            Inventory = [Item(1, DossierState.Anonymized), bare], TenantId = host.TenantExternalId
        }).AsTask());

        // Only item 1 reaches the original batch; the entry without a list item is absent.
        Assert.Equal([1], batches[FileType.OriginalDocument].Values.Select(b => b.Index!.Value));
    }

    // The portal always sends the dossier's inventory columns.
    private static readonly Dictionary<string, DossierExportColumnDefinitionDto> Columns = new()
    {
        ["A"] = new DossierExportColumnDefinitionDto { HeaderName = "Bestandsnaam", PropertyName = DossierExportInventoryListField.FileName }
    };

    /// <summary>
    /// Builds an inventory item whose list item and file names follow the index, with one original
    /// and one final anonymized file carrying fresh ids. For example, `Item(3, …)` gives
    /// `DossierDocumentId` 3 and files named "document 3.pdf".
    /// </summary>
    private static InventoryItemDto Item(int index, DossierState state, Action<InventoryItemDto>? change = null)
    {
        var item = new InventoryItemDto
        {
            Index = index,
            InventoryListItem = new InventoryListItemDto { DossierDocumentId = index, DocumentState = state, FileName = $"document {index}.pdf" },
            Files =
            [
                new GetFileResponseDto { FileId = Guid.NewGuid(), FileName = $"document {index}.pdf", FileType = FileType.OriginalFile },
                new GetFileResponseDto { FileId = Guid.NewGuid(), FileName = $"document {index}.pdf", FileType = FileType.FinalAnonymized }
            ]
        };
        // The callback runs after the item is fully built, so it can override any part, including
        // replacing the list item with null.
        change?.Invoke(item);
        return item;
    }

    /// <summary>
    /// `Use` needs a result type, so the lambda returns true, which is discarded. The publisher
    /// comes from its own scope, which is disposed once publishing finishes.
    /// </summary>
    private static Task Publish(DocumentHost host, INotification notification) =>
        host.Use<IPublisher, bool>(async p =>
        {
            await p.Publish(notification);
            return true;
        });
}
