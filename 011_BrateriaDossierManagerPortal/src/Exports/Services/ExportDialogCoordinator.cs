/*
 * Drives a dossier export dialog. It loads the dossier and checks whether it has anonymized
 * documents, turns that into default export options, and builds either a tracked export request or
 * a workflow export call. It also maps tracked export statuses into view states for the dialog.
 * CreateDefaultOptions needs the result of LoadAsync, since it reads the dossier's ExternalExport
 * flag and the anonymized-files flag from it. Both export paths share BuildColumnMapAsync and read
 * the sort settings from the injected SortingService at the moment they build the request. Error
 * states pass through NormalizeErrorMessages and otherwise fall back to fixed Dutch texts chosen
 * by error type.
 */
using Brateria.DossierManager.Portal.ComponentLibrary.Exports;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Exports.Models;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.Portal.Exports.Services;

/// <summary>
/// Keeps no mutable state of its own; every view-state factory returns a new object, and all data
/// comes from the three injected services.
/// </summary>
public sealed class ExportDialogCoordinator
{
    private readonly IDossierService _dossierService;
    private readonly IDocumentService _documentService;
    /// <summary>
    /// Sort field and direction are read from this shared service at build time, so the export
    /// follows whatever sorting it holds when the request is built.
    /// </summary>
    private readonly SortingService _sortingService;

    public ExportDialogCoordinator(
        IDossierService dossierService,
        IDocumentService documentService,
        SortingService sortingService)
    {
        _dossierService = dossierService;
        _documentService = documentService;
        _sortingService = sortingService;
    }

    /// <summary>
    /// The dossier lookup and the anonymized-files check run one after the other; an exception from
    /// either reaches the caller and no partial result is returned.
    /// </summary>
    public async Task<ExportDialogLoadResult> LoadAsync(int dossierId)
    {
        var dossier = await _dossierService.GetDossierById(dossierId);
        var hasAnonymizedFiles = await HasAnonymizedFilesAsync(dossierId);

        return new ExportDialogLoadResult
        {
            Dossier = dossier,
            HasAnonymizedFiles = hasAnonymizedFiles
        };
    }

    public ExportOptionsModel CreateDefaultOptions(
        ExportDialogMode mode,
        ExportDialogLoadResult loadResult,
        int selectedDocumentCount)
    {
        // Annotation options apply only to whole-dossier exports, so in Documents mode
        // IncludeAnnotation and IncludePageNumbers stay false even when anonymized files exist.
        var supportsAnnotationOptions = mode == ExportDialogMode.Dossier;
        var hasAnonymizedFiles = loadResult.HasAnonymizedFiles;

        // Example: Dossier mode with anonymized files turns on every include flag and leaves
        // ExportToWorkflow false. Documents mode with 3 selected documents and none anonymized
        // gives IncludeAnonymizedFiles, IncludeAnnotation and IncludePageNumbers false and
        // SelectedDocumentCount 3; in Dossier mode the count is null.
        return new ExportOptionsModel
        {
            IncludeInventoryList = true,
            IncludeOriginalFiles = true,
            IncludeIntermediateFiles = true,
            IncludeAnonymizedFiles = hasAnonymizedFiles,
            IncludeAnnotation = supportsAnnotationOptions && hasAnonymizedFiles,
            IncludePageNumbers = supportsAnnotationOptions && hasAnonymizedFiles,
            AnnotationPosition = ExportAnnotationPosition.LowerRight,
            ExportToWorkflow = false,
            CanExportToWorkflow = loadResult.Dossier.ExternalExport,
            HasAnonymizedFiles = hasAnonymizedFiles,
            SupportsAnnotationOptions = supportsAnnotationOptions,
            SelectedDocumentCount = mode == ExportDialogMode.Documents ? selectedDocumentCount : null
        };
    }

    public ExportDialogViewState CreateIdleState() => new()
    {
        Kind = ExportDialogStateKind.Idle
    };

    public ExportDialogViewState CreatePreparingState() => new()
    {
        Kind = ExportDialogStateKind.Preparing,
        StageText = "Export wordt voorbereid..."
    };

    public ExportDialogViewState CreateWorkflowCompletedState() => new()
    {
        Kind = ExportDialogStateKind.Completed,
        StageText = "Export is naar de workflow verstuurd.",
        SuccessMessage = "De export is succesvol naar de workflow verstuurd."
    };

    public ExportDialogViewState CreateTrackedState(TrackedDossierExportStatusViewModel statusViewModel)
    {
        // Maps Pending to Submitted, InProgress to Running and Completed to ReadyForDownload
        // without any download links. Failed becomes an error state with the default text for
        // TrackedExportFailed, and any other value falls back to the preparing state.
        return statusViewModel switch
        {
            TrackedDossierExportStatusViewModel.Pending => new ExportDialogViewState
            {
                Kind = ExportDialogStateKind.Submitted,
                StageText = "Export staat in de wachtrij..."
            },
            TrackedDossierExportStatusViewModel.InProgress => new ExportDialogViewState
            {
                Kind = ExportDialogStateKind.Running,
                StageText = "Export wordt voorbereid..."
            },
            TrackedDossierExportStatusViewModel.Completed => new ExportDialogViewState
            {
                Kind = ExportDialogStateKind.ReadyForDownload,
                StageText = "Export is klaar om te downloaden."
            },
            TrackedDossierExportStatusViewModel.Failed => CreateErrorState("TrackedExportFailed"),
            _ => CreatePreparingState()
        };
    }

    /// <summary>
    /// Only this overload copies download details, and only for Completed. Failed carries the
    /// server's messages, and every other status is handed to the enum overload above.
    /// </summary>
    public ExportDialogViewState CreateTrackedState(PortalTrackedDossierExportStatusViewModel status)
    {
        if (status.Status == TrackedDossierExportStatusViewModel.Completed)
        {
            return new ExportDialogViewState
            {
                Kind = ExportDialogStateKind.ReadyForDownload,
                StageText = "Export is klaar om te downloaden.",
                IsZipParts = status.IsZipParts,
                PartCount = status.PartCount,
                DownloadUrl = status.DownloadUrl,
                PartDownloadUrls = (status.PartDownloadUrls ?? [])
                    .Select(part => new ExportDownloadPartModel
                    {
                        PartId = part.PartId,
                        Url = part.Url
                    })
                    .ToArray() ?? Array.Empty<ExportDownloadPartModel>()
            };
        }

        if (status.Status == TrackedDossierExportStatusViewModel.Failed)
        {
            // Passing the server's message and list lets a specific error text replace the generic
            // one whenever either is non-blank.
            return CreateErrorState(
                "TrackedExportFailed",
                status.ErrorMessage,
                status.ErrorMessages);
        }

        return CreateTrackedState(status.Status);
    }

    /// <summary>
    /// Copies the download fields from the current state so the links stay available after the
    /// dialog moves to Completed.
    /// </summary>
    public ExportDialogViewState CreateDownloadStartedState(ExportDialogViewState currentState) => new()
    {
        Kind = ExportDialogStateKind.Completed,
        StageText = "Download wordt gestart...",
        SuccessMessage = "De download is gestart in een nieuw tabblad.",
        IsZipParts = currentState.IsZipParts,
        PartCount = currentState.PartCount,
        DownloadUrl = currentState.DownloadUrl,
        PartDownloadUrls = currentState.PartDownloadUrls
    };

    public ExportDialogViewState CreateErrorState(
        string errorType,
        string? message = null,
        IEnumerable<string>? messages = null)
    {
        var normalizedMessages = NormalizeErrorMessages(message, messages);

        // Example: with no usable messages the text comes from the errorType, so "AuthExpired"
        // gives the session text. With one message, that message is shown. With two distinct
        // messages the generic multiple-errors text is shown, and the full list is kept in
        // ErrorMessages.
        var resolvedMessage = normalizedMessages.Count switch
        {
            0 => GetDutchErrorMessage(errorType),
            1 => normalizedMessages.First(),
            _ => "Er zijn meerdere fouten opgetreden tijdens het exporteren."
        };

        return new ExportDialogViewState
        {
            Kind = ExportDialogStateKind.Failed,
            ErrorType = errorType,
            ErrorMessage = resolvedMessage,
            ErrorMessages = normalizedMessages,
            StageText = "Fout..."
        };
    }

    public async Task<CreateExportRequestDto> BuildTrackedRequestAsync(
        int dossierId,
        ExportOptionsModel options,
        IEnumerable<Guid> selectedDocumentIds)
    {
        var columnMap = await BuildColumnMapAsync(dossierId);

        return new CreateExportRequestDto
        {
            IncludeAnonymizedFiles = options.IncludeAnonymizedFiles,
            IncludeIntermediateFiles = options.IncludeIntermediateFiles,
            IncludeInventoryList = options.IncludeInventoryList,
            IncludeOriginalFiles = options.IncludeOriginalFiles,
            IncludeAnnotation = options.IncludeAnnotation,
            IncludePageNumbers = options.IncludePageNumbers,
            AnnotationPosition = MapAnnotationPosition(options.AnnotationPosition),
            DossierId = dossierId,
            SelectedDocuments = selectedDocumentIds,
            OrderByFieldName = _sortingService.OrderByFieldName,
            SortAscending = _sortingService.SortAscending.GetValueOrDefault(true),
            ColumnMap = columnMap,
            BlockZipParts = true,
            IncludeFilename = options.IncludeFileName
        };
    }

    public Task<TrackedDossierExportStartResponseViewModel> RequestTrackedExportAsync(
        CreateExportRequestDto request)
    {
        return _dossierService.RequestTrackedExportAsync(request);
    }

    public Task<PortalTrackedDossierExportStatusViewModel> GetTrackedExportStatusAsync(Guid exportId)
    {
        return _dossierService.GetTrackedExportStatusAsync(exportId);
    }

    public async Task ExportToWorkflowAsync(
        int dossierId,
        ExportOptionsModel options,
        IEnumerable<Guid> selectedDocumentIds)
    {
        // Uses the same column map as the tracked request, but this call receives neither the
        // annotation position nor the file-name option.
        var columnMap = await BuildColumnMapAsync(dossierId);

        await _dossierService.ExportExternal(
            options.IncludeInventoryList,
            options.IncludeOriginalFiles,
            options.IncludeIntermediateFiles,
            options.IncludeAnonymizedFiles,
            options.IncludeAnnotation,
            options.IncludePageNumbers,
            dossierId,
            selectedDocumentIds,
            _sortingService.OrderByFieldName,
            _sortingService.SortAscending,
            columnMap);
    }

    private async Task<bool> HasAnonymizedFilesAsync(int dossierId)
    {
        // Asks the service for anonymized documents only, then checks each returned document's
        // State again, so the result is true only if at least one returned document really is
        // Anonymized.
        var documents = await _documentService.GetDocumentsByDossierId(
            dossierId,
            states: [DocumentState.Anonymized]);

        return documents.Item1.Any(document =>
            document.State == DocumentState.Anonymized);
    }

    private async Task<Dictionary<string, InventoryListColumnDefDto>?> BuildColumnMapAsync(int dossierId)
    {
        var inventoryConfig = await _dossierService.GetInventoryConfigAsync(dossierId);
        // An empty stored configuration falls back to InventoryDefaults, so the column map handed
        // to either export path is built from the defaults rather than being empty.
        var config = inventoryConfig.Count > 0
            ? inventoryConfig
            : InventoryDefaults.ToDtoMap();

        // PropertyName is cast to the files enum by its underlying numeric value, so the two enums
        // must keep the same numbering for columns to map to the right fields.
        return config.ToDictionary(
            kvp => kvp.Key,
            kvp => new InventoryListColumnDefDto
            {
                PropertyName = (Brateria.Files.Contracts.V1.Document.Enums.InventoryListField)kvp.Value.PropertyName,
                HeaderName = kvp.Value.HeaderName
            });
    }

    private static Brateria.Files.Contracts.V1.Document.Enums.AnnotationPosition MapAnnotationPosition(ExportAnnotationPosition position)
    {
        // LowerRight and any unlisted value both map to LowerRight, which matches the default set
        // in CreateDefaultOptions.
        return position switch
        {
            ExportAnnotationPosition.UpperLeft => Brateria.Files.Contracts.V1.Document.Enums.AnnotationPosition.UpperLeft,
            ExportAnnotationPosition.UpperRight => Brateria.Files.Contracts.V1.Document.Enums.AnnotationPosition.UpperRight,
            ExportAnnotationPosition.LowerLeft => Brateria.Files.Contracts.V1.Document.Enums.AnnotationPosition.LowerLeft,
            _ => Brateria.Files.Contracts.V1.Document.Enums.AnnotationPosition.LowerRight
        };
    }

    /// <summary>
    /// Unknown error types get the general text; "DownstreamApi" happens to share that same text.
    /// </summary>
    private static string GetDutchErrorMessage(string errorType)
    {
        return errorType switch
        {
            "AuthExpired" => "Uw sessie is verlopen of u bent niet geautoriseerd om deze actie uit te voeren. Vernieuw de pagina en probeer de export opnieuw.",
            "TrackedExportFailed" => "De export kon niet worden voorbereid. Probeer het opnieuw of neem contact op met de beheerder.",
            "DownstreamApi" => "Er is een fout opgetreden tijdens het exporteren.",
            "Unexpected" => "Er is een onverwachte fout opgetreden tijdens het exporteren.",
            _ => "Er is een fout opgetreden tijdens het exporteren."
        };
    }

    private static List<string> NormalizeErrorMessages(string? message, IEnumerable<string>? messages)
    {
        // Drops blank entries, trims the rest and removes duplicates with case-sensitive
        // comparison, keeping the order in which each message first appears; a null list becomes
        // an empty one.
        var normalizedMessages = messages
            ?.Where(candidate => !string.IsNullOrWhiteSpace(candidate))
            .Select(candidate => candidate.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList() ?? [];

        if (string.IsNullOrWhiteSpace(message))
        {
            return normalizedMessages;
        }

        var normalizedMessage = message.Trim();

        // The single message is used only when the list has no entries. Example: messages null
        // with message " Timeout " gives ["Timeout"], while messages ["A", "A "] with message "B"
        // gives ["A"].
        if (normalizedMessages.Count > 0)
        {
            return normalizedMessages;
        }

        if (!normalizedMessages.Contains(normalizedMessage, StringComparer.Ordinal))
        {
            normalizedMessages.Insert(0, normalizedMessage);
        }

        return normalizedMessages;
    }
}
