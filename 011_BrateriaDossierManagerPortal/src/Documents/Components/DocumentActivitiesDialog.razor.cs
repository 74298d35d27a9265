/*
 * Shows the activity log of one document in a dossier inside a dialog, with from/until time
 * filters, a sortable time column and a CSV download of the loaded list. The parent calls
 * LoadActivities with the ids, which resets filters and sort order and fetches through
 * DocumentService. The search button and the time header call ReloadActivities, which reuses the
 * stored ids with the current filters and sort order. The dialog's confirm button runs
 * DownloadLogs over the in-memory Activities, and closing clears state before the parent's
 * callback runs. The markup is built by hand, and the state flags decide which status block and
 * table rows appear.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;

namespace Brateria.DossierManager.Portal.Documents.Components;

public class DocumentActivitiesDialog : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildRenderTree on each render.
    /// </summary>
    private Dialog _dialog;
    
    /// <summary>
    /// Passed straight through to the inner Dialog, so the parent alone controls visibility.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; }
    
    /// <summary>
    /// Invoked by CloseCallBackInternal only after this component has cleared its own state.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; }
    
    /// <summary>
    /// LoadActivities sets these three and closing nulls them; while the ids are null,
    /// ReloadActivities does nothing.
    /// </summary>
    private int? _dossierId;
    private Guid? _documentId;
    private string? _documentTitle;

    /// <summary>
    /// If any of these two or _errorOccurred is true, BuildDialogBody shows the status card above
    /// the filters.
    /// </summary>
    private bool _downloadInProgress = false;
    private bool _downloadSuccess = false;

    /// <summary>
    /// Each load replaces this list. The table renders it and the CSV export reads it, so an export
    /// holds exactly the filtered, sorted rows last fetched.
    /// </summary>
    public List<ActivityViewModel> Activities { get; set; } = new();
    
    /// <summary>
    /// Shared by download and reload failures; the message is shown in bold inside the red alert.
    /// </summary>
    private bool _errorOccurred = false;
    private string? _errorMessage = null;
    
    /// <summary>
    /// Disables the confirm button and swaps the table rows for a spinner row.
    /// </summary>
    private bool _loadingActivities = false;

    [Inject]
    public IDocumentService DocumentService { get; set; } = null!; 
    
    [Inject]
    public IJSRuntime JSRuntime { get; set; } = null!;
 
    /// <summary>
    /// The first render request lets the spinner appear before the service call is awaited.
    /// Exceptions from the service are not caught here and reach the caller.
    /// </summary>
    public async Task LoadActivities(Guid documentId, int dossierId, string? documentTitle = null)
    {
        this._loadingActivities = true;
        StateHasChanged();
        
        _downloadSuccess = false;
        _errorOccurred = false;
        _errorMessage = null;
        
        _dossierId = dossierId;
        _documentId = documentId;
        _documentTitle = documentTitle;
        
        // Clearing the filters means the GetXForApi helpers return null below, so every fresh open
        // fetches without time bounds.
        FromTimeStamp = null; 
        UntilTimeStamp = null; 
        
        _sortOrder = "desc";

        if (_dossierId.HasValue && _documentId.HasValue)
        {
            
            var fromTimeStampString = GetFromTimeStampForApi();
            var untilTimeStampString = GetUntilTimeStampForApi();
            
            Activities = await DocumentService.GetDocumentActivities(_dossierId.Value, _documentId.Value, fromTimeStampString, untilTimeStampString, _sortOrder);
        }

        this._loadingActivities = false;
        StateHasChanged();
    }
    
    /// <summary>
    /// Being async void, this matches the Action overload of EventCallback.Factory.Create, so the
    /// dialog does not wait for it. Filters and sort order are left as they are; the next
    /// LoadActivities resets them.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        Activities.Clear();
        
        _dossierId = null;
        _documentId = null;
        _documentTitle = null;
        _errorMessage = null;
        _downloadSuccess = false;
        _downloadInProgress = false;
        
        await CloseCallBack.InvokeAsync();
    }
    
    /// <summary>
    /// Builds the CSV from the list already in memory rather than fetching again.
    /// </summary>
    private async Task DownloadLogs()
    {
        // The property pattern is true for both a null and an empty list.
        if (Activities is not { Count: > 0 })
        {
            _errorOccurred = true;
            _downloadSuccess = false;
            _downloadInProgress = false;
            _errorMessage = "Geen activiteiten om te downloaden.";
            StateHasChanged();
            return;
        }
        
        _downloadInProgress = true;
        _downloadSuccess = false;
        _errorOccurred = false;
        _errorMessage = null;
        StateHasChanged();

        var sb = new StringBuilder();
        // Four columns, one more than the on-screen table; IpAddress appears only in the export.
        sb.AppendLine("Timestamp,UserName,IpAddress,Type");
        
        foreach (var activity in Activities)
        {
            // "O" writes the timestamp in round-trip ISO 8601 form with fractional seconds. User
            // name and IP address go through Escape so commas or quotes in them do not shift
            // columns.
            sb.AppendLine(CultureInfo.InvariantCulture, $"{activity.TimeStamp:O},{Escape(activity.UserName)},{Escape(activity.IpAddress)},{GetActivityTypeDescription(activity.Type)}");
        }

        var fileContent = sb.ToString();
        // For a title "Jaar verslag/2", the '/' is dropped and the space becomes '_', giving
        // "document-activities-Jaar_verslag2-{guid}.csv". With no title the name is
        // "document-activities-{guid}.csv".
        var docTitlePart = string.IsNullOrWhiteSpace(_documentTitle) ? "" : $"-{MakeSafeFilename(_documentTitle)}";
        var fileName = $"document-activities{docTitlePart}-{_documentId}.csv";

        try
        {
            // The named JavaScript function must be defined on the page. Any exception from the
            // interop call lands in the catch and its message is shown.
            await JSRuntime.InvokeVoidAsync("brateriaBlazorDownloadFile", fileName, fileContent);
            _downloadSuccess = true;
        }
        catch (Exception ex)
        {
            _errorOccurred = true;
            _errorMessage = "Download mislukt: " + ex.Message;
        }
        finally
        {
            // Runs on both paths so the "Downloaden..." spinner never stays on screen.
            _downloadInProgress = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes the characters that Path.GetInvalidFileNameChars reports for the platform running
    /// this code, then turns spaces into underscores.
    /// </summary>
    private static string MakeSafeFilename(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return "";
        }
        var invalidChars = Path.GetInvalidFileNameChars();
        var safe = new string(input.Where(c => !invalidChars.Contains(c)).ToArray());
        return safe.Replace(" ", "_");
    }
    
    /// <summary>
    /// Day-first format with a 24-hour clock. Invariant culture keeps '/' and ':' as literal
    /// separators instead of the current culture's. Null means no lower bound is sent.
    /// </summary>
    private string? GetFromTimeStampForApi()
    {
        if (FromTimeStamp == null) 
        {
            return null;
        }
        return FromTimeStamp.Value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Same format as the from bound; null means no upper bound.
    /// </summary>
    private string? GetUntilTimeStampForApi()
    {
        if (UntilTimeStamp == null) 
        {
            return null;
        }
        return UntilTimeStamp.Value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }
    
    /// <summary>
    /// Uses whatever filters and sort order are set at the moment. Unlike LoadActivities, it
    /// catches service errors and shows them in the status card.
    /// </summary>
    public async Task ReloadActivities()
    {
        if (_documentId is not null && _dossierId is not null)
        {
            _loadingActivities = true;
            _errorOccurred = false;
            _errorMessage = null;
            StateHasChanged();

            var fromTimeStampString = GetFromTimeStampForApi();
            var untilTimeStampString = GetUntilTimeStampForApi();
            
            try
            {
                Activities = await DocumentService.GetDocumentActivities(_dossierId.Value, _documentId.Value, fromTimeStampString, untilTimeStampString, _sortOrder);
            }
            catch (Exception ex)
            {
                _errorOccurred = true;
                _errorMessage = "Laden mislukt: " + ex.Message;
            }
            finally
            {
                _loadingActivities = false;
                StateHasChanged();
            }
        }
    }
    
    /// <summary>
    /// Sent to the service as-is, so only "asc" and "desc" are produced; LoadActivities resets it
    /// to "desc".
    /// </summary>
    private string _sortOrder = "desc";
    
    /// <summary>
    /// The reload runs without being awaited so the click handler returns at once. ReloadActivities
    /// catches its own errors and requests renders itself, so discarding the task loses no failure.
    /// </summary>
    private void ToggleSortOrder()
    {
        _sortOrder = _sortOrder == "asc" ? "desc" : "asc";
        _ = ReloadActivities();
    }
    
    /// <summary>
    /// Quotes a field only when it holds a comma or a quote and doubles any inner quotes, so a"b,c
    /// becomes "a""b,c". Null and empty values become an empty field.
    /// </summary>
    private static string Escape(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }
        if (value.Contains(',') || value.Contains('"'))
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        return value;
    }
    
    /// <summary>
    /// Reads the [Description] attribute on the enum member by reflection and falls back to the
    /// member name when the attribute is absent.
    /// </summary>
    private static string? GetActivityTypeDescription(DocumentActivityType type)
    {
        var field = type.GetType().GetField(type.ToString());
        var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field!, typeof(DescriptionAttribute))!;
        return attribute == null
            ? type.ToString()
            : attribute.Description;
    }
    
    /// <summary>
    /// Bound to the datetime-local inputs. Changing them only updates these values; the search
    /// button must be pressed to refetch.
    /// </summary>
    public DateTime? FromTimeStamp { get; set; }
    public DateTime? UntilTimeStamp { get; set; }

    /// <summary>
    /// Each parameter is fixed to its own sequence number, which lets the diff match parameters
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", _documentTitle ?? "");
        builder.AddComponentParameter(2, "DialogSize", "big");
        builder.AddComponentParameter(3, "IsVisible", IsVisible);
        builder.AddComponentParameter(4, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
        builder.AddComponentParameter(5, "OnSubmitCallBack", EventCallback.Factory.Create(this, DownloadLogs));
        // The confirm button stays disabled while a load is in progress, so a download cannot read
        // a list that is about to be replaced.
        builder.AddComponentParameter(6, "IsConfirmButtonDisabled", (bool?)_loadingActivities);
        builder.AddComponentParameter(7, "DialogConfirmButtonText", "Download Csv");
        builder.AddComponentParameter(8, "ConfirmIconText", "download");
        builder.AddComponentParameter(9, "DialogCancelButtonText", "Annuleer");
        // Passed as a RenderFragment, so the body is rebuilt from current state each time the
        // dialog renders.
        builder.AddAttribute(10, "BodyTemplate", new RenderFragment(BuildDialogBody));
        builder.AddComponentReferenceCapture(11, component => _dialog = (Dialog)component);
        builder.CloseComponent();
    }

    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        // The card stays visible until a new LoadActivities call or close resets the flags.
        if (_downloadInProgress || _downloadSuccess || _errorOccurred)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-3 download-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-items-center text-muted mb-2");
            if (_downloadInProgress)
            {
                builder.AddMarkupContent(4, "<span class=\"spinner-border spinner-border-sm text-black-50 me-2\" role=\"status\" aria-hidden=\"true\"></span>\n<span>Downloaden...</span>");
            }
            builder.CloseElement();

            if (_downloadSuccess)
            {
                builder.AddMarkupContent(5, "<div class=\"alert alert-success mt-3\" role=\"alert\">De download van het activiteitenlog is succesvol gestart. U kunt dit scherm sluiten.</div>");
            }

            if (_errorOccurred)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "alert alert-danger mt-3");
                builder.AddAttribute(8, "role", "alert");
                builder.AddMarkupContent(9, "Er is een fout opgetreden tijdens het downloaden.<br>\n");
                builder.OpenElement(10, "strong");
                builder.AddContent(11, _errorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(12, "<hr class=\"border-1 text-black-50\">");
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "mb-3 d-flex align-items-end gap-2");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex-grow-1");
        builder.AddMarkupContent(17, "<label for=\"fromTimeStamp\" class=\"form-label\">Vanaf tijdstip</label>");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "id", "fromTimeStamp");
        builder.AddAttribute(20, "type", "datetime-local");
        builder.AddAttribute(21, "class", "form-control");
        // The value is written with seconds, and the binder parses changes back with the same
        // format and culture. Clearing the input yields null, which removes that bound.
        builder.AddAttribute(22, "value", BindConverter.FormatValue(FromTimeStamp, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => FromTimeStamp = value, FromTimeStamp, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        // Marks "value" as changed by onchange so the renderer does not overwrite what the browser
        // already holds.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "flex-grow-1");
        builder.AddMarkupContent(26, "<label for=\"untilTimeStamp\" class=\"form-label\">Tot tijdstip</label>");
        builder.OpenElement(27, "input");
        builder.AddAttribute(28, "id", "untilTimeStamp");
        builder.AddAttribute(29, "type", "datetime-local");
        builder.AddAttribute(30, "class", "form-control");
        builder.AddAttribute(31, "value", BindConverter.FormatValue(UntilTimeStamp, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, value => UntilTimeStamp = value, UntilTimeStamp, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Triggers ReloadActivities with the filters as currently entered.
        builder.OpenComponent<EvviviaButton>(33);
        builder.AddComponentParameter(34, "Colour", Colour.Primary);
        builder.AddComponentParameter(35, "OnButtonClick", EventCallback.Factory.Create(this, ReloadActivities));
        builder.AddComponentParameter(36, "Icon", "bi bi-search");
        builder.AddComponentParameter(37, "ToolTip", "Zoek logs vanaf datum");
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "activities-table-scroll");
        builder.OpenElement(40, "table");
        builder.AddAttribute(41, "class", "table table-striped table-hover");

        builder.OpenElement(42, "thead");
        builder.AddAttribute(43, "class", "sticky-header");
        builder.OpenElement(44, "tr");
        builder.OpenElement(45, "th");
        // Clicking toggles the order and refetches from the service rather than sorting rows in
        // the browser.
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSortOrder));
        builder.AddAttribute(47, "class", "evvivia-cursor-pointer");
        builder.AddMarkupContent(48, "Tijdstip\n");
        if (_sortOrder == "asc")
        {
            builder.AddMarkupContent(49, "<span class=\"bi bi-arrow-up\"></span>");
        }
        else
        {
            builder.AddMarkupContent(50, "<span class=\"bi bi-arrow-down\"></span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(51, "<th>Gebruiker</th>\n<th>Activiteit</th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(52, "tbody");
        // The loading branch takes precedence, so existing rows are hidden during a reload.
        if (_loadingActivities)
        {
            builder.AddMarkupContent(53, "<tr><td colspan=\"4\" class=\"text-center\"><span class=\"spinner-border text-primary spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>\n<span class=\"ms-2\">Loading...</span></td></tr>");
        }
        else if (Activities != null && Activities.Any())
        {
            foreach (var activity in Activities)
            {
                builder.OpenElement(54, "tr");
                builder.OpenElement(55, "td");
                // "g" gives a short date and time in the current culture without seconds, unlike
                // the full timestamp in the CSV.
                builder.AddContent(56, activity.TimeStamp.ToString("g"));
                builder.CloseElement();
                builder.OpenElement(57, "td");
                builder.AddContent(58, activity.UserName);
                builder.CloseElement();
                builder.OpenElement(59, "td");
                builder.AddContent(60, GetActivityTypeDescription(activity.Type));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(61, "<tr><td colspan=\"4\" class=\"text-center\">Geen activiteiten gevonden.</td></tr>");
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
