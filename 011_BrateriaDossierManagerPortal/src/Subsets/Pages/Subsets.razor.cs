/*
 * Code-behind for a Blazor page, limited to four tenant roles, that lists the subsets of the
 * dossier whose integer id is in the route. The list is loaded once at initialization through the
 * subset service. Each row action either navigates to a subset or opens a dialog: the dialog's
 * component reference is loaded with the subset first, then its nullable show flag is set to true
 * so the markup shows it. JavaScript tooltips are set up after the first render and cleaned up on
 * disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Extensions;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.DossierManager.Portal.Subsets.Components;

namespace Brateria.DossierManager.Portal.Subsets.Pages;

[Route("/dossier/{DossierId:int}/subsets")]
[Microsoft.AspNetCore.Authorization.Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
public partial class Subsets : IAsyncDisposable
{
	[Inject] private ISubsetService _subsetService { get; set; } = null!;
	[Inject] private NavigationManager _navigationManager { get; set; } = null!;
	/// <summary>
	/// Bound from the route segment, which the route constraint limits to an int; it is used both
	/// to fetch the list and to build subset links.
	/// </summary>
	[Parameter] public int DossierId { get; set; }
	[Inject] private ToastService _toastService { get; set; } = null!;
	[Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
	[Inject] private ILogger<Subsets> _logger { get; set; } = null!;

	/// <summary>
	/// Starts empty, so the markup has a list to render before loading finishes and after a failed
	/// load.
	/// </summary>
	private List<SubsetListItemViewModel> _subsets = [];
	private bool _isLoading;

	protected override async Task OnInitializedAsync()
    {
        // Runs once per component instance, so the list reflects the DossierId present at
        // initialization.
        await RefreshSubsets();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Initialize tooltips after first render
            await JSRuntime.InvokeVoidAsync("refreshTooltips");

            // This queues one more render, and because firstRender is false on that pass the
            // tooltip script is not invoked again.
            StateHasChanged(); // We need to have to overflow-tooltips work.
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    #region ConfirmDeleteSubset

    private bool? _showConfirmDeleteSubsetDialog;

    private ConfirmDeleteSubsetDialog? _confirmDeleteSubsetDialog;

    /// <summary>
    /// The dialog reference is only assigned after the markup has rendered, so calling this before
    /// then throws.
    /// </summary>
    private Task ShowConfirmDeleteDialog(Guid subsetId)
    {
        if (_confirmDeleteSubsetDialog is null)
        {
            throw new InvalidOperationException(
                $"Ref to {nameof(_showConfirmDeleteSubsetDialog)} is required!");
        }

        // The subset id is handed to the dialog before the flag flips, so the dialog opens already
        // tied to that subset.
        _confirmDeleteSubsetDialog.SetData(subsetId);

        _showConfirmDeleteSubsetDialog = true;

        return Task.CompletedTask;
    }

    private Task ConfirmDeleteDialogClosed()
    {
        if (_confirmDeleteSubsetDialog is null)
        {
            throw new InvalidOperationException(
                "Ref to _showConfirmDeleteDocumentsDialog is required!");
        }

        // This dialog is closed by setting false, while the other dialogs here reset their flag to
        // null.
        _showConfirmDeleteSubsetDialog = false;

        return Task.CompletedTask;
    }

    #endregion

    #region GetSubsets

    private async Task RefreshSubsets()
    {
        try
        {
            // Set before the await so the markup can show a loading state while the request is
            // pending.
            _isLoading = true;
            IReadOnlyCollection<SubsetListItemViewModel> subsets = await _subsetService.GetSubsetsByDossierId(DossierId);

            _subsets = subsets.ToList();
        }
        catch (HttpRequestException ex)
        {
            // A 403 shows a warning and navigates to the application's base URI instead of staying
            // on this page.
            if (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast("Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.", "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri);
            }
            else
            {
                // Any other HTTP failure keeps the previous list, which is empty on first load,
                // and is logged with the dossier id and status code. Exceptions other than
                // HttpRequestException are not caught here.
                _logger.LogWarning(ex, "Failed to load subsets for dossier {DossierId} (status {StatusCode}).", DossierId, ex.StatusCode);
                _toastService?.OpenWarningToast("Het laden van de subsets is mislukt. Probeer het opnieuw.", "Laden mislukt");
            }
        }
        finally
        {
            // Runs on success and on failure, so the loading state never stays stuck.
            _isLoading = false;
        }
    }

    #endregion

    #region GoToSubset

    private void GoToSubset(Guid subsetId)
    {
        _navigationManager.NavigateTo(PageRouteConstants.SubsetRouteWithId(DossierId, subsetId));
    }

    #endregion

    #region EditSubset

    private bool? _showEditSubsetNameDialog;

    private EditSubsetNameDialog? _editSubsetNameDialog;

    private async Task ShowEditSubsetNameDialog(Guid subsetId)
    {
        if (_editSubsetNameDialog is null)
        {
            throw new InvalidOperationException(
                $"Ref to {nameof(_editSubsetNameDialog)} is required!");
        }

        // LoadSubset is awaited before the flag is set, so the dialog is shown only after its data
        // has loaded. If it throws, the dialog stays hidden.
        await _editSubsetNameDialog.LoadSubset(subsetId);

        _showEditSubsetNameDialog = true;
    }

    private void EditSubsetNameDialogClosed()
    {
        _showEditSubsetNameDialog = null;
    }

    #endregion EditSubset

    #region EditComment

    private bool? _showEditCommentDialog;

    private EditCommentDialog? _editCommentDialog;

    private async Task ShowEditCommentDialog(Guid subsetId)
    {
        if (_editCommentDialog is null)
        {
            throw new InvalidOperationException(
                $"Ref to {nameof(_editCommentDialog)} is required!");
        }

        await _editCommentDialog.LoadSubset(subsetId);

        _showEditCommentDialog = true;
    }

    private void EditCommentDialogClosed()
    {
        _showEditCommentDialog = null;
    }

    #endregion EditComment

    #region EditTags

    private bool? _showEditTagsDialog;

    private EditTagsDialog? _editTagsDialog;

    private async Task ShowEditTagsDialog(Guid subsetId)
    {
        if (_editTagsDialog is null)
        {
            throw new InvalidOperationException(
                $"Ref to {nameof(_editTagsDialog)} is required!");
        }

        await _editTagsDialog.LoadSubset(subsetId);

        _showEditTagsDialog = true;
    }

    private void EditTagsDialogClosed()
    {
        _showEditTagsDialog = null;
    }

    #endregion EditTags

    #region EditUserStatus

    private bool? _showEditUserStatusDialog;

    private EditUserStatusDialog? _editUserStatusDialog;

    private async Task ShowEditUserStatusDialog(Guid subsetId)
    {
        if (_editUserStatusDialog is null)
        {
            throw new InvalidOperationException(
                $"Ref to {nameof(_editUserStatusDialog)} is required!");
        }

        await _editUserStatusDialog.LoadSubset(subsetId);

        _showEditUserStatusDialog = true;
    }

    private void EditUserStatusDialogClosed()
    {
        _showEditUserStatusDialog = null;
    }

    #endregion EditUserStatus

    #region CreateSubset

    private bool? _showCreateSubsetDialog;

    private void ShowCreateSubsetDialog()
    {
        _showCreateSubsetDialog = true;
    }

    private void CreateSubsetDialogClosed()
    {
        _showCreateSubsetDialog = null;
    }

    #endregion CreateSubset

    private void CheckAllSubsets(ChangeEventArgs e)
    {
        // The checkbox value is read as a nullable bool. For example, true checks every row, while
        // false or any non-bool value becomes false and unchecks every row.
        var isChecked = e.Value as bool?;
        foreach (var subset in _subsets)
        {
            subset.IsSelected = isChecked ?? false;
        }

        // Each row's IsSelected was changed in place, so a re-render is requested to update the
        // row checkboxes.
        StateHasChanged();
    }

    // blazor-UI-server version
    public async ValueTask DisposeAsync()
    {
        // Pairs with the refreshTooltips call made on first render.
        await JSRuntime.InvokeVoidSafeAsync("cleanupTooltips");
        GC.SuppressFinalize(this);
    }
}
