/*
 * Renders the body of an export dialog: an optional selected-document count, a status card driven
 * by the dialog state, and switches plus an annotation-position picker bound to the export
 * options. The component never changes its Options parameter. Each control change clones the
 * options, sets one field, runs Normalize to clear settings whose prerequisites are off, and sends
 * the result through OnOptionsChanged. The parent must pass that model back in before the switches
 * move. BuildRenderTree builds the markup by hand and hands the status card, each switch and the
 * position picker to helpers that open their own regions, while retry and download clicks go
 * straight to the parent's callbacks.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.StatusMessage;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.SwitchField;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.ActionLinkList;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.SegmentedChoice;
using Brateria.DossierManager.Portal.ComponentLibrary.Exports;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.ExportDialogContent;

public class ExportDialogContent : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this class opens, so they all match the same
    /// scoped styles; the two literal markup strings in RenderStatusSection spell the same
    /// attribute inline instead of reading this constant.
    /// </summary>
    private const string ScopeAttribute = "b-9tfgol2umg";

    /// <summary>
    /// Shared by all instances and passed to SegmentedChoice as is; each Value is the enum member
    /// name, which is what SelectedAnnotationPosition produces and what
    /// HandleAnnotationPositionChangedAsync parses back, so selection matches by name.
    /// </summary>
    private static readonly IReadOnlyCollection<SegmentedChoiceOption> _annotationPositionOptions =
    [
        new() { Value = ExportAnnotationPosition.TopRight.ToString(), Label = "Rechtsboven" },
        new() { Value = ExportAnnotationPosition.TopLeft.ToString(), Label = "Linksboven" },
        new() { Value = ExportAnnotationPosition.BottomRight.ToString(), Label = "Rechtsonder" },
        new() { Value = ExportAnnotationPosition.BottomLeft.ToString(), Label = "Linksonder" }
    ];

    /// <summary>
    /// Treated as read-only input: handlers clone it instead of changing it, so the rendered switch
    /// values follow this object until the parent replaces it.
    /// </summary>
    [Parameter][EditorRequired] public ExportOptionsModel Options { get; set; } = new();
    [Parameter][EditorRequired] public ExportDialogViewState State { get; set; } = new();
    /// <summary>
    /// Only Selection changes the output, by allowing the selected-document count line.
    /// </summary>
    [Parameter] [EditorRequired] public ExportDialogMode Mode { get; set; }
    /// <summary>
    /// Joined to each control's suffix with an underscore by BuildId; with the default, the
    /// inventory switch gets the id "export_inventory", so two instances with the same prefix
    /// produce the same ids.
    /// </summary>
    [Parameter] public string IdPrefix { get; set; } = "export";
    /// <summary>
    /// Receives a normalized clone after every switch or position change; with no delegate bound
    /// the change goes nowhere and the controls keep showing the old values.
    /// </summary>
    [Parameter] public EventCallback<ExportOptionsModel> OnOptionsChanged { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }
    [Parameter] public EventCallback OnDownload { get; set; }
    [Parameter] public EventCallback OnDownloadAllParts { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Non-null only in Selection mode with a known count; a count of 3 gives "Geselecteerde
    /// documenten: 3", while a null count or any other mode hides the line.
    /// </summary>
    private string? SelectionCountText
    {
        get
        {
            return Mode == ExportDialogMode.Selection
                ? Options.SelectedDocumentCount is int count
                    ? $"Geselecteerde documenten: {count}"
                    : null
                : null;
        }
    }

    private bool ShowWorkflowOption => Options.CanExportToWorkflow;
    private bool ShowAnnotationToggle => Options.SupportsAnnotationOptions;
    private bool ShowPageNumberToggle => Options.SupportsAnnotationOptions;
    /// <summary>
    /// The position picker appears only when the annotation toggle is visible and currently
    /// switched on.
    /// </summary>
    private bool ShowAnnotationDetails => ShowAnnotationToggle && Options.IncludeAnnotation;
    /// <summary>
    /// Locked while busy or when there are no anonymized files, matching Normalize, which forces
    /// IncludeAnonymizedFiles off in that case.
    /// </summary>
    private bool AnonymizedSwitchDisabled => State.IsBusy || !Options.HasAnonymizedFiles;
    private bool FileNameSwitchDisabled => State.IsBusy;
    /// <summary>
    /// Mirrors the prerequisites Normalize enforces for annotation and page numbers: both need the
    /// inventory list and the anonymized files, so their switches are locked while either is off
    /// instead of accepting a value Normalize would undo.
    /// </summary>
    private bool AnnotationSwitchDisabled => State.IsBusy || !Options.IncludeInventoryList || !Options.IncludeAnonymizedFiles;
    private bool AnnotationPositionDisabled => AnnotationSwitchDisabled || !Options.IncludeAnnotation;
    private bool ShowStatusMessage => !string.IsNullOrWhiteSpace(StatusMessageText);
    /// <summary>
    /// A single error is shown only through the status message text; the bulleted list appears only
    /// in the Error state with two or more messages.
    /// </summary>
    private bool ShowErrorMessagesList => State.Kind == ExportDialogStateKind.Error && State.ErrorMessages.Count > 1;

    private IReadOnlyCollection<string> ErrorMessages =>
        ShowErrorMessagesList ? State.ErrorMessages : ReadOnlyCollection<string>.Empty;

    private string CurrentStageText => State.StageText ?? string.Empty;
    private string CurrentStatusMessage => StatusMessageText ?? string.Empty;

    /// <summary>
    /// Error shows State.ErrorMessage, the three working kinds share one fixed warning, and Ready
    /// and Completed prefer State.SuccessMessage with a fixed fallback; any other kind gives null,
    /// which hides the StatusMessage component through ShowStatusMessage.
    /// </summary>
    private string? StatusMessageText => State.Kind switch
    {
        ExportDialogStateKind.Error => State.ErrorMessage,
        ExportDialogStateKind.Preparing => "Bezig met exporteren, sluit dit scherm niet!",
        ExportDialogStateKind.Queued => "Bezig met exporteren, sluit dit scherm niet!",
        ExportDialogStateKind.InProgress => "Bezig met exporteren, sluit dit scherm niet!",
        ExportDialogStateKind.Ready => State.SuccessMessage ?? "De export is gereed om te downloaden. Klik op 'Download export' om de bestanden te downloaden.",
        ExportDialogStateKind.Completed => State.SuccessMessage ?? "De export is gereed om te downloaden. Klik op 'Download export' om de bestanden te downloaden.",
        _ => null
    };

    /// <summary>
    /// Every kind not listed, including the three working kinds, uses the Info tone.
    /// </summary>
    private StatusMessageTone StatusTone => State.Kind switch
    {
        ExportDialogStateKind.Error => StatusMessageTone.Error,
        ExportDialogStateKind.Ready => StatusMessageTone.Success,
        ExportDialogStateKind.Completed => StatusMessageTone.Success,
        _ => StatusMessageTone.Info
    };

    private string? StatusIconClass => State.Kind switch
    {
        ExportDialogStateKind.Error => "bi bi-exclamation-triangle-fill",
        ExportDialogStateKind.Ready => "bi bi-check-circle-fill",
        ExportDialogStateKind.Completed => "bi bi-check-circle-fill",
        _ => null
    };

    private string? StatusActionText => State.ShowRetryAction ? null : null;

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads as (a bound primary callback with
    /// non-blank text) or at least one part link; either half alone shows the download list.
    /// </summary>
    private bool ShowDownloadActions =>
        PrimaryDownloadAction.HasDelegate && !string.IsNullOrWhiteSpace(PrimaryDownloadActionText)
        || DownloadActions.Length > 0;

    /// <summary>
    /// Chosen by IsZipParts alone, independently of the label computed below.
    /// </summary>
    private EventCallback PrimaryDownloadAction => State.IsZipParts ? OnDownloadAllParts : OnDownload;

    /// <summary>
    /// Zip parts with at least one part URL get the "all parts" label; otherwise only DownloadUrl
    /// decides, and a blank URL gives null, which fails the primary half of ShowDownloadActions.
    /// </summary>
    private string? PrimaryDownloadActionText => State.IsZipParts && State.PartDownloadUrls.Count > 0
        ? "Download alle delen"
        : string.IsNullOrWhiteSpace(State.DownloadUrl)
            ? null
            : "Download export";

    /// <summary>
    /// Builds a new array on every read, one link per part in the order of State.PartDownloadUrls;
    /// a part with PartId 2 becomes "Download deel 2". It is read twice per render, once for
    /// visibility and once as the parameter.
    /// </summary>
    private ActionLinkItem[] DownloadActions => State.PartDownloadUrls
        .Select(part => new ActionLinkItem
        {
            Text = $"Download deel {part.PartId}",
            Url = part.Url
        })
        .ToArray();

    /// <summary>
    /// Gives the enum name, such as "TopRight", matching the option Values.
    /// </summary>
    private string SelectedAnnotationPosition => Options.AnnotationPosition.ToString();

    private string BuildId(string suffix) => $"{IdPrefix}_{suffix}";

    /// <summary>
    /// Each handler below sets one field on a clone through UpdateOptionsAsync, so the parent
    /// receives the options after normalization, not just the changed field.
    /// </summary>
    private Task HandleIncludeInventoryListChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeInventoryList = value);

    private Task HandleIncludeOriginalFilesChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeOriginalFiles = value);

    private Task HandleIncludeIntermediateFilesChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeIntermediateFiles = value);

    private Task HandleIncludeAnonymizedFilesChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeAnonymizedFiles = value);

    private Task HandleIncludeFileNameChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeFileName = value);

    private Task HandleExportToWorkflowChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.ExportToWorkflow = value);

    private Task HandleIncludeAnnotationChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludeAnnotation = value);

    private Task HandleIncludePageNumbersChangedAsync(bool value) =>
        UpdateOptionsAsync(options => options.IncludePageNumbers = value);

    /// <summary>
    /// Values arrive as enum names from the option list; a null or unparsable value is ignored and
    /// OnOptionsChanged is not raised.
    /// </summary>
    private Task HandleAnnotationPositionChangedAsync(string? selectedValue)
    {
        if (!Enum.TryParse<ExportAnnotationPosition>(selectedValue, out var annotationPosition))
        {
            return Task.CompletedTask;
        }

        return UpdateOptionsAsync(options => options.AnnotationPosition = annotationPosition);
    }

    /// <summary>
    /// Cloning leaves the bound Options untouched until the parent supplies a replacement, and the
    /// change is applied before Normalize so turning one switch off can clear the fields that
    /// depend on it. For example, with annotation and page numbers on, turning off the inventory
    /// list sends options where all three are false.
    /// </summary>
    private Task UpdateOptionsAsync(Action<ExportOptionsModel> applyChanges)
    {
        var options = Options.Clone();
        applyChanges(options);
        Normalize(options);

        return OnOptionsChanged.InvokeAsync(options);
    }

    /// <summary>
    /// Only ever sets flags to false, so running it twice gives the same result. The order matters:
    /// anonymized files are cleared first, because the annotation and page-number checks below read
    /// IncludeAnonymizedFiles.
    /// </summary>
    private static void Normalize(ExportOptionsModel options)
    {
        if (!options.CanExportToWorkflow)
        {
            options.ExportToWorkflow = false;
        }

        if (!options.HasAnonymizedFiles)
        {
            options.IncludeAnonymizedFiles = false;
        }

        if (!options.SupportsAnnotationOptions || !options.IncludeAnonymizedFiles || !options.IncludeInventoryList)
        {
            options.IncludeAnnotation = false;
        }

        if (!options.SupportsAnnotationOptions || !options.IncludeInventoryList || !options.IncludeAnonymizedFiles)
        {
            options.IncludePageNumbers = false;
        }
    }

    /// <summary>
    /// Each sequence number is fixed to its source position, and conditional blocks keep theirs
    /// whether shown or not; helpers get distinct outer numbers and restart at zero inside their
    /// own regions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "export-dialog-content");
        builder.AddAttribute(2, ScopeAttribute);

        // Read once into a local so the getter runs only once per render.
        var selectionCountText = SelectionCountText;
        if (!string.IsNullOrWhiteSpace(selectionCountText))
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "mb-0 text-muted");
            builder.AddAttribute(5, ScopeAttribute);
            builder.AddContent(6, selectionCountText);
            builder.CloseElement();
        }

        // HasStatusSection alone decides whether the status card and its divider appear.
        if (State.HasStatusSection)
        {
            RenderStatusSection(builder, 7);
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "export-dialog-options");
        builder.AddAttribute(12, ScopeAttribute);

        // The first three switches and the workflow switch are locked only while busy; the others
        // take the derived disabled flags above.
        RenderSwitch(builder, 13, "inventory", "Exporteer inventarislijst",
            Options.IncludeInventoryList, HandleIncludeInventoryListChangedAsync, State.IsBusy);
        RenderSwitch(builder, 14, "original", "Exporteer originele bestanden",
            Options.IncludeOriginalFiles, HandleIncludeOriginalFilesChangedAsync, State.IsBusy);
        RenderSwitch(builder, 15, "intermediate", "Exporteer tussentijdse versies",
            Options.IncludeIntermediateFiles, HandleIncludeIntermediateFilesChangedAsync, State.IsBusy);
        RenderSwitch(builder, 16, "anonymized", "Exporteer geanonimiseerde versies",
            Options.IncludeAnonymizedFiles, HandleIncludeAnonymizedFilesChangedAsync, AnonymizedSwitchDisabled);
        RenderSwitch(builder, 17, "filename", "Voeg bestandsnaam toe als annotatie",
            Options.IncludeFileName, HandleIncludeFileNameChangedAsync, FileNameSwitchDisabled);

        if (ShowWorkflowOption)
        {
            RenderSwitch(builder, 18, "workflow", "Exporteer naar workflow",
                Options.ExportToWorkflow, HandleExportToWorkflowChangedAsync, State.IsBusy);
        }

        // Page numbers render before the document-number annotation, and the two toggles appear or
        // vanish together because both depend on SupportsAnnotationOptions.
        if (ShowPageNumberToggle)
        {
            RenderSwitch(builder, 19, "page_numbers", "Voeg paginanummer toe als annotatie",
                Options.IncludePageNumbers, HandleIncludePageNumbersChangedAsync, AnnotationSwitchDisabled);
        }

        if (ShowAnnotationToggle)
        {
            RenderSwitch(builder, 20, "annotation", "Voeg documentnummer toe als annotatie",
                Options.IncludeAnnotation, HandleIncludeAnnotationChangedAsync, AnnotationSwitchDisabled);
        }

        if (ShowAnnotationDetails)
        {
            RenderAnnotationPosition(builder, 21);
        }

        // Closes the options container first, then the outer wrapper.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Everything in the card is numbered inside the region opened on the passed sequence, so its
    /// numbers 0 to 27 cannot clash with the caller's.
    /// </summary>
    private void RenderStatusSection(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "export-dialog-status-card download-card p-3");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex align-items-center text-muted mb-2");
        builder.AddAttribute(5, ScopeAttribute);
        // The spinner shows only while busy; the stage text beside it is always rendered, as an
        // empty string when State.StageText is null.
        if (State.IsBusy)
        {
            builder.AddMarkupContent(6, "<span class=\"spinner-border spinner-border-sm text-black-50 me-2\" role=\"status\" aria-hidden=\"true\" b-9tfgol2umg></span>");
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex-grow-1");
        builder.AddAttribute(9, ScopeAttribute);
        builder.AddContent(10, CurrentStageText);
        builder.CloseElement();
        builder.CloseElement();

        if (ShowStatusMessage)
        {
            builder.OpenComponent<StatusMessage>(11);
            builder.AddComponentParameter(12, "Message", CurrentStatusMessage);
            builder.AddComponentParameter(13, "Tone", StatusTone);
            builder.AddComponentParameter(14, "IconClass", StatusIconClass);
            builder.AddComponentParameter(15, "ActionText", StatusActionText);
            builder.AddComponentParameter(16, "OnAction", OnRetry);
            builder.CloseComponent();
        }

        if (ShowErrorMessagesList)
        {
            builder.OpenElement(17, "ul");
            builder.AddAttribute(18, "class", "export-dialog-error-list mb-0 mt-2");
            builder.AddAttribute(19, ScopeAttribute);
            // Every item reuses sequences 20 to 22 and has no key, so list items are matched by
            // position across renders.
            foreach (var errorMessage in ErrorMessages)
            {
                builder.OpenElement(20, "li");
                builder.AddAttribute(21, ScopeAttribute);
                builder.AddContent(22, errorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (ShowDownloadActions)
        {
            builder.OpenComponent<ActionLinkList>(23);
            builder.AddComponentParameter(24, "PrimaryActionText", PrimaryDownloadActionText);
            builder.AddComponentParameter(25, "OnPrimaryAction", PrimaryDownloadAction);
            // Passed as the read-only collection interface rather than the array type.
            builder.AddComponentParameter(26, "Actions", (IReadOnlyCollection<ActionLinkItem>)DownloadActions);
            builder.CloseComponent();
        }

        builder.CloseElement();
        // The divider sits after the card inside the same region, so it is shown and hidden
        // together with it.
        builder.AddMarkupContent(27, "<hr class=\"export-dialog-divider border-1 text-black-50\" b-9tfgol2umg>");

        builder.CloseRegion();
    }

    /// <summary>
    /// Puts one SwitchField in its own region, so the caller's sequence keeps several switches
    /// apart while the inner numbers stay identical.
    /// </summary>
    private void RenderSwitch(
        RenderTreeBuilder builder,
        int sequence,
        string idSuffix,
        string label,
        bool value,
        Func<bool, Task> onValueChanged,
        bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SwitchField>(0);
        builder.AddComponentParameter(1, "Id", BuildId(idSuffix));
        builder.AddComponentParameter(2, "Class", "export-dialog-switch");
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Value", value);
        // Created with this component as receiver, so this component re-renders once the handler
        // finishes.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, onValueChanged));
        builder.AddComponentParameter(6, "Disabled", disabled);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderAnnotationPosition(RenderTreeBuilder builder, int sequence)
    {
        // The same id goes on the label's for attribute and on the picker, tying the label to it.
        var positionId = BuildId("annotation_position");

        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "export-dialog-annotation-position d-flex flex-column gap-1");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "export-dialog-annotation-label form-label mb-0");
        builder.AddAttribute(5, "for", positionId);
        builder.AddAttribute(6, ScopeAttribute);
        builder.AddContent(7, "Documentnummerpositie:");
        builder.CloseElement();

        builder.OpenComponent<SegmentedChoice>(8);
        builder.AddComponentParameter(9, "Id", positionId);
        builder.AddComponentParameter(10, "AriaLabel", "Documentnummerpositie");
        builder.AddComponentParameter(11, "SelectedValue", SelectedAnnotationPosition);
        builder.AddComponentParameter(12, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, HandleAnnotationPositionChangedAsync));
        builder.AddComponentParameter(13, "Options", _annotationPositionOptions);
        builder.AddComponentParameter(14, "Class", "export-dialog-annotation-choice");
        // True whenever the annotation switch is locked, or while the annotation itself is off.
        builder.AddComponentParameter(15, "Disabled", AnnotationPositionDisabled);
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseRegion();
    }
}
