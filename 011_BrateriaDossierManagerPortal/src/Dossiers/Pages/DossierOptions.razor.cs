/*
 * Settings page for a single dossier, reached by its id in the route, where an administrator or
 * coordinator edits three independent groups of settings: document deduplication, the columns of
 * the inventory export, and how export file names are built. On load, RefreshDossier fetches the
 * dossier and its file name settings, and OnInitializedAsync splits the inventory columns into a
 * Selected list and an Available list. Drag-and-drop handlers move columns between and within the
 * two lists, and a dialog renames selected columns. Each edit sets a per-group changed flag.
 * SaveAllSettings validates, sends only the changed groups, then reloads everything and clears the
 * flags.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Enums;
using PageRouteConstants = Brateria.DossierManager.Portal.Core.Constants.PageRouteConstants;

namespace Brateria.DossierManager.Portal.Dossiers.Pages;

[Route("/dossier/{DossierId:int}/instellingen")]
[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator")]
public partial class DossierOptions : ComponentBase
{
    private DossierViewModel _dossier;
	
    /// <summary>
    /// Stays null until a dossier has loaded; SaveAllSettings does nothing while it is null.
    /// </summary>
    private bool? _deduplicateDraft;
	[Parameter] public int dossierId { get; set; }

    /// <summary>
    /// Fixed order of the parts in a generated file name, independent of the numeric bit order of
    /// the flags.
    /// </summary>
    private static readonly FileNameParts[] _partOrder =
    {
	    FileNameParts.Prefix,
	    FileNameParts.DocNumber,
	    FileNameParts.Id,
	    FileNameParts.FileName,
	    FileNameParts.Suffix
    };



    // Drag & drop state
    private enum DropZone { None, Available, Selected }
    /// <summary>
    /// Invariant kept by the load and drop code: Available items carry their default header name,
    /// while Selected items carry an empty HeaderName to mean "use the default" or a custom name.
    /// </summary>
    private List<InventoryListColumnDefDto> AvailableItems { get; set; } = new();
    private List<InventoryListColumnDefDto> SelectedItems { get; set; } = new();
    private InventoryListColumnDefDto DraggingItem { get; set; }
    private DropZone DraggingFromZone { get; set; }
    private int DraggingFromIndex { get; set; }
    private DropZone PlaceholderZone { get; set; }
    /// <summary>
    /// Top and bottom of each list item in the list the drag started from, measured once in
    /// OnDragStart so that drag-over events need no JavaScript round trip.
    /// </summary>
    private List<(double top, double bottom)> _cachedRects;
    // Placeholder (insertion indicator)
    private int PlaceholderIndex { get; set; } = -1;

    private ElementReference _availableUl;
    private ElementReference _selectedUl;

    // HeaderName ref
    private bool? _showHeaderNameDialog;
    private HeaderNameDialog _headerNameDialog;
    private InventoryListColumnDefDto _itemBeingEdited;

    private bool _deduplicateSettingsChanged;
    private bool _inventoryConfigSettingsChanged;
    /// <summary>
    /// Default parts, which RefreshDossier also falls back to when the dossier has no stored
    /// setting.
    /// </summary>
    private FileNameParts _parts = FileNameParts.DocNumber | FileNameParts.Id | FileNameParts.FileName;
    private FileNameSeparator _separator = FileNameSeparator.Underscore;
    private string _prefix = "";
    private string _suffix = "";
    private string _prefixValidationError;
    private string _suffixValidationError;
    private bool _exportFileNameSettingsChanged;

    #region injects
    [Inject] 
    private IDossierService _dossierService { get; set; } = default!;

    [Inject] 
    private Brateria.DossierManager.Portal.Core.Dossiers.Services.IDossierService DossierService { get; set; } = default!;

    [Inject] 
    private IExportFileNameSettingService _exportFileNameSettingService { get; set; } = default!;

    [Inject] 
    private IJSRuntime JS { get; set; } = default!;

    [Inject] 
    private ILogger<DossierOptions> _logger { get; set; } = default!;

    [Inject] 
    private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Not injected, so it can be null; every call uses ?. and then simply shows nothing.
    /// </summary>
    private RenviRo _toast { get; set; } = default!;
    #endregion

    private static Dictionary<FileNameParts, string> _partsMap
    {
        // The getter builds a new dictionary on every access.
        get { return new Dictionary<FileNameParts, string>{
		    { FileNameParts.Prefix, "Prefix" },
		    { FileNameParts.DocNumber, "Document nummer" },
		    { FileNameParts.Id, "Document ID" },
		    { FileNameParts.FileName, "Bestandsnaam export" },
		    { FileNameParts.Suffix, "Suffix" }
	    }; }
    }

    private void TogglePart(FileNameParts part)
    {
        // XOR flips a single flag: for example, DocNumber|Id|FileName toggled with Prefix gains
        // Prefix, and toggling again removes it.
        _parts ^= part;
        _exportFileNameSettingsChanged = true;

        // Toggling prefix or suffix clears its inline error; SaveAllSettings re-checks the values
        // anyway.
        if (part == FileNameParts.Prefix)
        {
            _prefixValidationError = null;
        }
        if (part == FileNameParts.Suffix)
        {
            _suffixValidationError = null;
        }
    }


    /// <summary>
    /// Falls back to the enum name for a part with no display label.
    /// </summary>
    private static string GetStringPart(FileNameParts part)
        => _partsMap.TryGetValue(part, out var name) ? name : part.ToString();

    private static string GetBadgeClass(bool isSelected)
    {
        return isSelected ? "filename-badge-selected" : "filename-badge-unselected";
    }





    // Computed preview
    private string Preview => GeneratePreview();

	/// <summary>
	/// Builds a sample name from fixed values plus the current prefix and suffix. The defaults give
	/// "1334_ID2_foobar.pdf"; adding Prefix "AB" with a Dash separator gives
	/// "AB-1334-ID2-foobar.pdf".
	/// </summary>
	private string GeneratePreview()
	{
		var partMap = new Dictionary<FileNameParts, string>
		{
			[FileNameParts.Prefix]        = _prefix,
			[FileNameParts.DocNumber] = "1334",
			[FileNameParts.Id]    = "ID2",
			[FileNameParts.FileName] = "foobar",
			[FileNameParts.Suffix]        = _suffix
		};

		// A separator value other than Dash, including an unknown one, produces "_".
		string separator = _separator switch
		{
			FileNameSeparator.Underscore  => "_",
			FileNameSeparator.Dash        => "-",
			_                             => "_"
		};

		var parts = _partOrder
			.Where(p => _parts.HasFlag(p))
			.Select(p => partMap[p]);

		return string.Join(separator, parts) + ".pdf";
	}
	
	 /// <summary>
	 /// Returns every defined flag except None whose bits are all set in the input, in the order
	 /// Enum.GetValues yields them.
	 /// </summary>
	 public static List<FileNameParts> GetActiveFlags(FileNameParts flags) =>
        Enum.GetValues<FileNameParts>()
            .Where(flag => flag != FileNameParts.None && flags.HasFlag(flag))
            .ToList();

    #region Lifecycle
    protected override async Task OnInitializedAsync()
    {
        // Loads the dossier first, so the deduplicate draft can start from the stored value.
        await RefreshDossier();
        if (_dossier is not null)
            _deduplicateDraft = _dossier.Deduplicate;

        // Call Service to get the configuration of the currently selected Dossier.
        // Convert the Dictionary coming from the backend to a workable extensive List.
        var serverConfig = await DossierService.GetInventoryConfigAsync(dossierId);

        // An empty server configuration means nothing has been saved yet, so every default column
        // starts as selected.
        if (serverConfig.Count > 0)
        {
            // Columns are ordered by the dictionary keys. A header name equal to the default
            // becomes empty, so the list keeps only real custom names; SaveAllSettings puts the
            // default back.
            SelectedItems = serverConfig
                .OrderBy(kv => kv.Key)
                .Select(kv => new InventoryListColumnDefDto
                {
                    PropertyName = kv.Value.PropertyName,
                    HeaderName = kv.Value.HeaderName == InventoryDefaults.DefaultHeaderMap[kv.Value.PropertyName]
                        ? string.Empty
                        : kv.Value.HeaderName
                })
                .ToList();
        }
        else
        {
            // Select all fields from InventoryDefaults.DefaultHeaderMap, and put them in 'Selected'. HeaderNames are empty.
            SelectedItems = InventoryDefaults.DefaultHeaderMap
                .Select(kvp => new InventoryListColumnDefDto
                {
                    PropertyName = kvp.Key,
                    HeaderName = string.Empty
                })
                .ToList();
        }



        // Select all fields from InventoryDefaults.DefaultHeaderMap that are not in 'Selected' and put them in 'Available'. HeaderNames are the default names.
        AvailableItems = InventoryDefaults.DefaultHeaderMap
		    .Where(kvp => SelectedItems.All(si => si.PropertyName != kvp.Key))
		    .Select(kvp => new InventoryListColumnDefDto
		    {
			    PropertyName = kvp.Key,
			    HeaderName = kvp.Value
		    })
		    .ToList();
        
        // Available receives only the default columns not already selected, so each property is in
        // exactly one list.
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Refreshes the dossier context. Used run initially when calling this page, but also after other actions that are run on another page but still influence this page.
    /// </summary>
    /// <returns>A task.</returns>
    private async Task RefreshDossier()
    {
        try
        {
            // With id 0, nothing is loaded and the changed flags are not reset.
            if (dossierId != 0)
            {
                _dossier = await _dossierService.GetDossierById(dossierId);

                // Load export filename settings
                var setting = await _exportFileNameSettingService.GetByDossierId(dossierId);
                // A missing setting restores the same defaults as the field initialisers.
                _parts = setting?.FileNameParts ?? (FileNameParts.DocNumber | FileNameParts.Id | FileNameParts.FileName);
                _separator = setting?.Separator ?? FileNameSeparator.Underscore;
                _suffix = setting?.Suffix ?? "";
                _prefix = setting?.Prefix ?? "";

                // Clearing the flags here makes the freshly loaded values count as unchanged;
                // SaveAllSettings depends on this after its reload.
                _deduplicateSettingsChanged = false;
                _exportFileNameSettingsChanged = false;
                _inventoryConfigSettingsChanged = false;
            }

            StateHasChanged();
        }
        catch (HttpRequestException ex)
        {
            // On a 500 response the user sees a warning and, after a short pause, is sent to the
            // dossier's documents page; both branches then navigate to the base URI.
            if (ex.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                _toast?.ShowWarning("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen.");
                //Give user time to read and press away the toast
                await Task.Delay(1000);
                Nav.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId(dossierId), forceLoad: false);
            }

            Nav.NavigateTo(Nav.BaseUri, forceLoad: false);
        }
    }
    #endregion
    #region Drag and drop lists
    /// <summary>
    /// Records what is dragged and from where, then measures the items of the source list for
    /// OnDragOver.
    /// </summary>
    private async void OnDragStart(DragEventArgs e, InventoryListColumnDefDto item, DropZone fromZone, int fromIndex)
    {
        DraggingItem = item;
        DraggingFromZone = fromZone;
        DraggingFromIndex = fromIndex;

        ElementReference targetRef = fromZone == DropZone.Available ? _availableUl : _selectedUl;
        _cachedRects = await GetItemRectanglesJS(targetRef);
    }

    private void OnDragOver(DragEventArgs e, DropZone zone)
    {
        // Ignores drags that did not start from one of these lists.
        if (DraggingItem == null) return;

        PlaceholderZone = zone;
        double mouseY = e.ClientY;

        if (_cachedRects == null || _cachedRects.Count == 0) return;

        // Finds the first item whose vertical midpoint lies below the cursor. For rectangles
        // (0,20),(20,40),(40,60), Y=25 passes the first midpoint 10 and stops at midpoint 30,
        // giving index 1; Y=70 matches none and gives 3, the end.
        int index = _cachedRects.Count;
        for (int i = 0; i < _cachedRects.Count; i++)
        {
            var rect = _cachedRects[i];
            double top = rect.top;
            double bottom = rect.bottom;

            if (mouseY < (top + bottom) / 2)
            {
                index = i;
                break;
            }
        }

        // Re-renders only when the insertion point actually moves, so a stream of drag-over events
        // stays cheap.
        if (index != PlaceholderIndex)
        {
            PlaceholderIndex = index;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Hides the insertion indicator; a drop after this inserts at the top, because OnDrop treats
    /// -1 as 0.
    /// </summary>
    private void OnDragLeave(DragEventArgs e)
    {
        if (DraggingItem == null) return;
        PlaceholderZone = DropZone.None;
        PlaceholderIndex = -1;
        StateHasChanged();
    }

    private void OnDrop(DragEventArgs e, DropZone toZone)
    {
        if (DraggingItem == null) return;

        // No placeholder means insert at the front.
        int dropIndex = PlaceholderIndex < 0 ? 0 : PlaceholderIndex;

        var sourceList = DraggingFromZone == DropZone.Available ? AvailableItems : SelectedItems;
        var targetList = toZone == DropZone.Available ? AvailableItems : SelectedItems;

        bool sameList = DraggingFromZone == toZone;

        // current index of the item in source list (before removal)
        int originalIndex = sourceList.IndexOf(DraggingItem);

        // Remove from source
        if (sourceList == AvailableItems)
        {
	        AvailableItems.Remove(DraggingItem);
        }
        else
        {
	        SelectedItems.Remove(DraggingItem);
        } // if same list and we removed an item that was before the drop index, the target index shinks by 1

        int insertIndex = dropIndex;

        // Within one list, removal shifts later positions down by one. For example, moving index 1
        // to placeholder 3 gives insert index 2, which places the item after the item that was at
        // index 2.
        if (sameList && dropIndex > originalIndex)
        {
            insertIndex--;
        }

        // Clamp to valid range: 0..targetList.Count (after removal)
        if (insertIndex < 0)
        {
            insertIndex = 0;
        }

        if (insertIndex > targetList.Count)
        {
            insertIndex = targetList.Count;
        }

        // Insert into target list
        if (toZone == DropZone.Available)
        {
            // Moving back to Available restores the default name, so any custom name is dropped.
            DraggingItem.HeaderName = InventoryDefaults.DefaultHeaderMap[DraggingItem.PropertyName];
            AvailableItems.Insert(insertIndex, DraggingItem);
        }
        else
        {
            // Entering Selected from Available starts with an empty name, meaning the default; a
            // reorder within Selected keeps the custom name.
            if (!sameList)
                DraggingItem.HeaderName = string.Empty;
            SelectedItems.Insert(insertIndex, DraggingItem);
        }

        // Clears all drag state so a new drag starts fresh, and marks the inventory configuration
        // for saving.
        DraggingItem = null;
        DraggingFromZone = DropZone.None;
        DraggingFromIndex = -1;
        PlaceholderIndex = -1;
        PlaceholderZone = DropZone.None;
        _cachedRects = null;
        _inventoryConfigSettingsChanged = true;
        StateHasChanged();
    }

    /// <summary>
    /// Runs when a drag ends without a drop, leaving no stale placeholder or item behind.
    /// </summary>
    private void OnDragEnd(DragEventArgs e)
    {
        // reset placeholder if drag cancelled
        PlaceholderZone = DropZone.None;
        PlaceholderIndex = -1;
        DraggingItem = null;
        _cachedRects = null;
        StateHasChanged();
    }

    private async Task<List<(double top, double bottom)>> GetItemRectanglesJS(ElementReference ulRef)
    {
        // Expects one array per list item, with the top as element 0 and the bottom as element 1.
        var arr = await JS.InvokeAsync<double[][]>("duallist.getItemRects", ulRef);
        return arr.Select(a => (a[0], a[1])).ToList();
    }
    #endregion

    #region OnclickHandlers
    private void Cancel()
    {
        // Leaves the page without saving; unsaved edits are lost.
        Nav.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId(dossierId), false, false);
    }

    /// <summary>
    /// Saves all dossier settings via their respectful services
    /// </summary>
    /// <returns></returns>
    private async Task SaveAllSettings()
    {
	    // Silent no-op until the dossier and its deduplicate value have loaded.
	    if (_dossier is null || _deduplicateDraft == null)
		    return;

	    if (!ValidateFileNameSettings(_parts, _prefix, _suffix))
            return;

       // Keyed by property name. A drop moves the item object rather than copying it, so each
       // property appears once. An empty HeaderName is written out as the default name.
       Dictionary<string, InventoryListColumnDefDto> inventoryConfig = SelectedItems
         .ToDictionary(dto => dto.PropertyName.ToString(), dto =>
         {
             return new InventoryListColumnDefDto
             {
                 PropertyName = dto.PropertyName,
                 HeaderName = string.IsNullOrWhiteSpace(dto.HeaderName)
                     ? InventoryDefaults.DefaultHeaderMap[dto.PropertyName]
                     : dto.HeaderName
             };
         });

        try
        {
            // Groups are saved in order: deduplicate, inventory, file name. If one call throws,
            // the later calls are skipped and the flags stay set, so the next save retries them.
            if (_deduplicateSettingsChanged)
                await _dossierService.UpdateDossierDeduplicate(_deduplicateDraft.Value, _dossier.ExternalTenantId, _dossier.Id);
            if (_inventoryConfigSettingsChanged)
                await _dossierService.SaveInventoryConfigAsync(inventoryConfig, dossierId);
			if (_exportFileNameSettingsChanged)
				await _exportFileNameSettingService.UpdateExportFileNameSetting(dossierId, _separator, _parts, "{\"Id\" : \"ID{value}\"}", _prefix, _suffix);

	        if (_inventoryConfigSettingsChanged || _deduplicateSettingsChanged || _exportFileNameSettingsChanged)
		        _toast?.ShowSuccess("Dossier instellingen opgeslagen.", "Instellingen opgeslagen");

	        // Reloads the server values and clears the changed flags, then syncs the draft with
	        // the stored deduplicate value.
	        await RefreshDossier();
	        _deduplicateDraft = _dossier.Deduplicate;
        }
        catch (Exception ex)
        {
	        _logger.LogError(ex, "An error occured while trying to save the dossierSettings: {Message}", ex.Message);
	        _toast?.ShowError("Het opslaan van de instellingen is mislukt. Probeer het nog eens.", "Instellingen opslaan mislukt");
        }
    }
   
	/// <summary>
	/// Validates the filename settings
	/// </summary>
	/// <returns></returns>
	private bool ValidateFileNameSettings(FileNameParts parts, string prefix, string suffix)
	{
		// At least one part must be active. Prefix and suffix are checked only when active: they
		// must be non-blank and at most 10 characters. The first failure shows a toast and stops
		// the save.
		if (parts == FileNameParts.None)
		{
			_toast?.ShowError("De bestandsnaam instellingen zijn niet correct. Zorg dat een bestand altijd uniek identificeerbaar is.", "Bestandsnaam instellingen fout");
			return false;
		}

		if (parts.HasFlag(FileNameParts.Prefix))
		{
			if (string.IsNullOrWhiteSpace(prefix))
			{
				_toast?.ShowError("Vul het prefixveld in. Dit veld mag niet leeg zijn.", "Prefix ontbreekt");
				return false;
			}

			if (prefix.Length > 10)
			{
				_toast?.ShowError("Prefix te lang, dit veld mag niet langer zijn dan 10 tekens.", "Prefix te lang");
				return false;
			}
		}

		if (parts.HasFlag(FileNameParts.Suffix))
		{
			if (string.IsNullOrWhiteSpace(suffix))
			{
				_toast?.ShowError("Vul het suffixveld in. Dit veld mag niet leeg zijn.", "Suffix ontbreekt");
				return false;
			}

			if (suffix.Length > 10)
			{
				_toast?.ShowError("Suffix te lang, dit veld mag niet langer zijn dan 10 tekens.", "Suffix te lang");
				return false;
			}
		}

		return true;
	}

    // Function to pass into the HeaderName component in order to execute things. This action acts as a large and just passes the header HeaderName and from there on uses HeaderName specific code.
    private void ShowEditHeaderNameDialog(InventoryListColumnDefDto item)
    {
        // Remembered so that OnDialogListEdited knows which column to rename.
        _itemBeingEdited = item;

        //if the item HeaderName is Null, the defaul one should be found instead
        var currentname = (string.IsNullOrWhiteSpace(item.HeaderName) ? InventoryDefaults.DefaultHeaderMap[item.PropertyName] : item.HeaderName);

        // The dialog reference may not exist yet; in that case only the visibility flag is set.
        _headerNameDialog?.LoadHeaderName(currentname);
        _showHeaderNameDialog = true;
    }
    // These are the callback to the HeaderName Dialog
    private void OnDialogListEdited(string newHeaderName)
    {
        if (_itemBeingEdited != null)
        {
            // Looks up the column in Selected by property name. If the column is not there,
            // nothing is renamed and nothing is marked changed, but the dialog still closes.
            var HeaderNameInSelected = SelectedItems.FirstOrDefault(x => x.PropertyName == _itemBeingEdited.PropertyName);
            if (HeaderNameInSelected != null)
            {
                HeaderNameInSelected.HeaderName = newHeaderName;
                _inventoryConfigSettingsChanged = true;
            }

            _itemBeingEdited = null;
            _showHeaderNameDialog = false;

            StateHasChanged();
        }
    }
    private void OnHeaderNameDialogClosed()
    {
        _showHeaderNameDialog = false;
        _itemBeingEdited = null;
    }

    /// <summary>
    /// Only records the draft value; it is sent on save.
    /// </summary>
    private void ToggleDeduplicate(bool value)
    {
        _deduplicateDraft = value;
        _deduplicateSettingsChanged = true;
    }
    #endregion

    #region EventCallbacks
    private void OnSeparatorChanged(ChangeEventArgs e)
    {
        if (e.Value is null)
            return;
        // TryParse accepts enum names or numeric strings; an unparsable value leaves the separator
        // unchanged.
        if (Enum.TryParse<FileNameSeparator>(e.Value.ToString(), out var val))
        {
            _separator = val;
            _exportFileNameSettingsChanged = true;

            StateHasChanged();
        }
    }
    private void OnPrefixChanged(ChangeEventArgs e)
    {
        if (e.Value is null)
            return;

        // The typed value is always stored so the input keeps what the user entered. An invalid
        // value while Prefix is active shows an inline error and does not mark the settings
        // changed. An inactive prefix accepts any value.
        var value = e.Value.ToString() ?? string.Empty;

        _prefixValidationError = null;

        if (_parts.HasFlag(FileNameParts.Prefix))
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                _prefixValidationError = "Prefix mag niet leeg zijn wanneer deze actief is.";
                _prefix = value;
                return;
            }
            if (value.Length > 10)
            {
                _prefixValidationError = "Prefix mag niet langer zijn dan 10 tekens.";
                _prefix = value;
                return;
            }
        }

        _prefix = value;
        _exportFileNameSettingsChanged = true;
    }
    private void OnSuffixChanged(ChangeEventArgs e)
    {
        if (e.Value is null)
            return;

        // Mirrors OnPrefixChanged: an invalid suffix while Suffix is active is stored and shown
        // with an error, but does not set the changed flag.
        var value = e.Value.ToString() ?? string.Empty;

        _suffixValidationError = null;

        if (_parts.HasFlag(FileNameParts.Suffix))
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                _suffixValidationError = "Suffix mag niet leeg zijn wanneer deze actief is.";
                _suffix = value;
                return;
            }

            if (value.Length > 10)
            {
                _suffixValidationError = "Suffix mag niet langer zijn dan 10 tekens.";
                _suffix = value;
                return;
            }
        }

        _suffix = value;
        _exportFileNameSettingsChanged = true;
    }
    #endregion
}
