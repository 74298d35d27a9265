using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Exports.Components;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Brateria.DossierManager.Portal.TenantAdmin.Components;

namespace Brateria.DossierManager.Portal.Common.Layouts;

public partial class MainLayout : LayoutComponentBase
{
    [Inject]
    private DialogService _dialogService { get; set; } = default!;
    [Inject]
    private ToastService _toastService { get; set; } = default!;
    /// <summary>
    /// Passed to the add documents dialog as its Toast parameter. The rendered RenviRo itself is
    /// bound to the toast service instead.
    /// </summary>
    private RenviRo _toast { get; set; } = default!;
    private bool? _showConfirmDeleteDossierDialog;
    private bool? _showEditDeadlineDialog;
    private bool? _showEditDossierNameDialog;
    private bool? _showEditUserStatusDialog;
    private bool? _showEditApplicantNameDialog;
    private bool? _showAssignUserToTenantDialog;
    private bool? _showAssignGroupToTenantDialog;
    private bool? _showAssignToUserDialog;
    private bool? _showEditUserRolesDialog;
    private bool? _showEditGroupRolesDialog;
    private bool? _showRemoveUserDialog;
    private bool? _showRemoveWorkflowDialog;
    private bool? _showDeleteGroupDialog;
    private bool? _showAddNewWorkflowToTenantDialog;
    private bool? _showSwitchTenantDialog;
    private bool? _showAddDocumentsToSubsetDialog;
    private bool? _showCompareDocumentsDialog;
    private bool? _showCreateDossierStatusDialog;
    private bool? _showDeleteDossierStatusDialog;
    /// <summary>
    /// Mirrors the dialog service's dossier id on each change.
    /// </summary>
    private int? _dossierId;
    private bool? _showDocumentActivitiesDialog;
    private bool? _showConfirmDeleteNotificationsDialog;
    private DossierExportDialogHost? _dossierExportDialogHost;
    private ErrorBoundary? errorBoundaryBody;
    private ErrorBoundary? errorBoundaryLeftNavMenu;

    /// <summary>
    /// OnInitialized event for MainLayout component that is called when the component is initialized.
    /// </summary>
    protected override void OnInitialized()
    {
        // Subscribe before copying the initial values so that a change raised during or after the
        // copy still reaches this layout. Dispose must remove this handler, or the service keeps
        // calling into a discarded layout.
        _dialogService.OnChange += OnServiceValueChanged;
        _dossierId = _dialogService.DossierId;
        _showEditUserStatusDialog = _dialogService.ShowEditUserStatusDialog;
        _showAssignGroupToTenantDialog = _dialogService.ShowAssignGroupToTenantDialog;
        _showEditDossierNameDialog = _dialogService.ShowEditDossierNameDialog;
        _showEditUserRolesDialog = _dialogService.ShowEditUserRolesDialog;
        _showEditGroupRolesDialog = _dialogService.ShowEditGroupRolesDialog;
        _showRemoveUserDialog = _dialogService.ShowRemoveUserDialog;
        _showRemoveWorkflowDialog = _dialogService.ShowRemoveWorkflowDialog;
        _showDeleteGroupDialog = _dialogService.ShowDeleteGroupDialog;
        _showEditDeadlineDialog = _dialogService.ShowEditDeadlineDialog;
        _showEditApplicantNameDialog = _dialogService.ShowEditApplicantNameDialog;
        _showAddNewWorkflowToTenantDialog = _dialogService.ShowAddNewWorkflowToTenantDialog;
        _showConfirmDeleteDossierDialog = _dialogService.ShowConfirmDeleteDossierDialog;
        _showSwitchTenantDialog = _dialogService.ShowSwitchTenantDialog;
        _showAddDocumentsToSubsetDialog = _dialogService.ShowAddDocumentsToSubsetDialog;
        _showCompareDocumentsDialog = _dialogService.ShowCompareDocumentsDialog;
        _showCreateDossierStatusDialog = _dialogService.ShowCreateDossierStatusDialog;
        _showDeleteDossierStatusDialog = _dialogService.ShowDeleteDossierStatusDialog;
        _showDocumentActivitiesDialog = _dialogService.ShowDocumentActivitiesDialog;
        _showConfirmDeleteNotificationsDialog = _dialogService.ShowConfirmDeleteNotificationsDialog;
    }

    /// <summary>
    /// OnServiceValueChanged event for MainLayout component that is called when a value in the _dialogService changes.
    /// </summary>
    private void OnServiceValueChanged()
    {
        _dossierId = _dialogService.DossierId;
        _showEditUserStatusDialog = _dialogService.ShowEditUserStatusDialog;
        _showAssignToUserDialog = _dialogService.ShowAssignToUserDialog;
        _showAssignUserToTenantDialog = _dialogService.ShowAssignUserToTenantDialog;
        _showAssignGroupToTenantDialog = _dialogService.ShowAssignGroupToTenantDialog;
        _showEditUserRolesDialog = _dialogService.ShowEditUserRolesDialog;
        _showRemoveUserDialog = _dialogService.ShowRemoveUserDialog;
        _showEditGroupRolesDialog = _dialogService.ShowEditGroupRolesDialog;
        _showRemoveWorkflowDialog = _dialogService.ShowRemoveWorkflowDialog;
        _showEditDossierNameDialog = _dialogService.ShowEditDossierNameDialog;
        _showEditDeadlineDialog = _dialogService.ShowEditDeadlineDialog;
        _showConfirmDeleteDossierDialog = _dialogService.ShowConfirmDeleteDossierDialog;
        _showEditApplicantNameDialog = _dialogService.ShowEditApplicantNameDialog;
        _showAddNewWorkflowToTenantDialog = _dialogService.ShowAddNewWorkflowToTenantDialog;
        _showDeleteGroupDialog = _dialogService.ShowDeleteGroupDialog;
        _showSwitchTenantDialog = _dialogService.ShowSwitchTenantDialog;
        _showAddDocumentsToSubsetDialog = _dialogService.ShowAddDocumentsToSubsetDialog;
        _showCreateDossierStatusDialog = _dialogService.ShowCreateDossierStatusDialog;
        _showDeleteDossierStatusDialog = _dialogService.ShowDeleteDossierStatusDialog;
        _showDocumentActivitiesDialog = _dialogService.ShowDocumentActivitiesDialog;
        _showCompareDocumentsDialog = _dialogService.ShowCompareDocumentsDialog;
        _showConfirmDeleteNotificationsDialog = _dialogService.ShowConfirmDeleteNotificationsDialog;
        // Raised from the dialog service rather than from a UI event, so Blazor does not re-render
        // on its own. Without this call the dialogs would not receive their new IsVisible values.
        StateHasChanged();
    }

    /// <summary>
    /// Disposes the component and unsubscribes from the dialog service's change event.
    /// </summary>
    public void Dispose()
    {
        _dialogService.OnChange -= OnServiceValueChanged;
    }

    /// <summary>
    /// Closes the edit dossier name dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditDossierNameDialogClosed()
    {
        // The dialog is closed first so its flag is false before the refresh reloads dossier data
        // that the dialog may have changed.
        await _dialogService.EditDossierName(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the create dossier status dialog and performs necessary actions.
    /// </summary>
    private async Task CreateDossierStatusDialogClosed()
    {
        // Closing does not wait here, and the tenant refresh runs after the close so the new
        // status list is picked up.
        _dialogService.CreateDossierStatus(false);
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Closes the delete dossier status dialog and performs necessary actions.
    /// </summary>
    private async Task CreateDeleteStatusDialogClosed()
    {
        // Mirrors the create status close: close first, then refresh the tenant so the removed
        // status disappears.
        _dialogService.DeleteDossierStatus(false);
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Closes the assign to user dialog and performs necessary actions.
    /// </summary>
    private async Task AssignToUserDialogClosed()
    {
        // Refreshing the dossier after closing shows the new assignee on the open dossier.
        await _dialogService.AssignToUser(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the confirm delete dossier dialog and performs necessary actions.
    /// </summary>
    private async Task ConfirmDeleteDossierDialogClosed()
    {
        // Only closes the dialog. A confirmed delete goes through OnSubmitCallBack, which reloads
        // the app.
        await _dialogService.ConfirmDeleteDossier(false);
    }

    /// <summary>
    /// Closes the confirm delete notifications dialog and performs necessary actions.
    /// </summary>
    private void ConfirmDeleteNotificationsDialogClosed()
    {
        // Only closes the dialog. The notification refresh runs through OnSubmitCallBack after a
        // confirmed delete.
        _dialogService.ConfirmDeleteNotifications(false);
    }

    /// <summary>
    /// Closes the compare documents dialog and performs necessary actions.
    /// </summary>
    private async Task CompareDocumentsDialogClosed()
    {
        await _dialogService.CompareDocuments(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the assign user to tenant dialog and performs necessary actions.
    /// </summary>
    private async Task AssignUserToTenantDialogClosed()
    {
        // Only closes the dialog. The tenant refresh runs through OnSubmitCallBack after a submit.
        await _dialogService.AssignUserToTenant(false);
    }

    /// <summary>
    /// Closes the assign group to tenant dialog and performs necessary actions.
    /// </summary>
    private void AssignGroupToTenantDialogClosed()
    {
        _dialogService.AssignGroupToTenant(false);
    }

    /// <summary>
    /// Closes the edit applicant name dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditApplicantNameDialogClosed()
    {
        await _dialogService.EditApplicantName(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Refreshes the tenant data asynchronously.
    /// </summary>
    private async Task RefreshTenant()
    {
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Refreshes the dossier data asynchronously.
    /// </summary>
    private async Task RefreshDossier()
    {
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Refreshes the notifications data asynchronously.
    /// </summary>
    private async Task RefreshNotifications()
    {
        await _dialogService.InvokeNotificationsRefresh();
    }

    /// <summary>
    /// Closes the edit deadline dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditDeadlineDialogClosed()
    {
        await _dialogService.EditDeadline(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the edit user roles dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditUserRolesDialogClosed()
    {
        _dialogService.SetUserRoles(false);
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Closes the edit group roles dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditGroupRolesDialogClosed()
    {
        _dialogService.SetGroupRoles(false);
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Closes the remove user dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task RemoveUserDialogClosed()
    {
        _dialogService.RemoveUser(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the remove workflow dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task RemoveWorkflowDialogClosed()
    {
        _dialogService.RemoveWorkflow(false);
        // Workflow changes refresh the workflow list, not the whole tenant.
        await _dialogService.InvokeWorkflowsRefresh();
    }

    /// <summary>
    /// Closes the delete group dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task DeleteGroupDialogClosed()
    {
        _dialogService.DeleteGroup(false);
        await _dialogService.InvokeTenantRefresh();
    }

    /// <summary>
    /// Closes the edit user status dialog and performs necessary actions.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task EditUserStatusDialogClosed()
    {
        await _dialogService.EditUserStatus(false);
        await _dialogService.InvokeDossierRefresh();
    }

    /// <summary>
    /// Closes the add new workflow to tenant dialog and performs any necessary actions.
    /// </summary>
    private async Task AddNewWorkflowToTenantDialogClosed()
    {
        _dialogService.AddNewWorkflowToTenant(false);
        // Uses the workflow refresh, like the remove workflow close, so the new workflow appears
        // in the list.
        await _dialogService.InvokeWorkflowsRefresh();
    }

    private Task OpenDossierExportDialog(int dossierId)
    {
        if (_dossierExportDialogHost == null)
        {
            // The ref is assigned only after the layout has rendered. A callback arriving before
            // that point fails here instead of with a null reference.
            throw new InvalidOperationException("Ref to DossierExportDialogHost is required!");
        }

        // The export dialog is opened by direct call on the host rather than through a visibility
        // flag in the dialog service.
        return _dossierExportDialogHost.OpenAsync(dossierId);
    }

    /// <summary>
    /// Closes the switch tenant dialog.
    /// </summary>
    private Task SwitchTenantDialogClosed()
    {
        // Closing passes null for both remaining arguments, so no tenant switch takes place. The
        // actual switch reloads the app through NavigateBack.
        _dialogService.SwitchTenant(false, null, null);
        return Task.CompletedTask;
    }

    private Task AddDocumentsToSubsetDialogClosed()
    {
        // Only closes the dialog. The dossier refresh runs through OnSubmitCallBack after
        // documents are added.
        _dialogService.AddDocumentsToSubset(false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the activities dialog.
    /// </summary>
    private async Task DocumentActivitiesDialogClosed()
    {
        // Clears the local flag right away, so the next render already passes false to the dialog
        // without waiting for the service to raise OnChange.
        _showDocumentActivitiesDialog = false;
        await _dialogService.GetActivities(false);
    }

    /// <summary>
    /// Navigates to the start page and reloads the entire page.
    /// </summary>
    private void NavigateBack()
    {
        // forceLoad reloads the whole app from the start page, so all component and service state,
        // including the signed-in user and tenant, is rebuilt. The dialogs that use this callback
        // work with a deleted dossier, a document comparison or a tenant switch.
        NavigationManager.NavigateTo("/", forceLoad: true);
    }

    /// <summary>
    /// Gets or sets the UserService and the CurrentActiveUser for the Main layout component.
    /// </summary>
    [Inject]
    private IUserService UserService { get; set; } = default!;
    private UserViewModel? CurrentActiveUser { get; set; }

    /// <summary>
    /// Handles the recovery of an error boundary after an error has occurred.
    /// </summary>
    /// <param name="errorBoundary">The error boundary instance that needs to be recovered.</param>
    private void Recover(ErrorBoundary? errorBoundary)
    {
        // Recover clears the caught error and renders the child content again. The ref is null
        // when its boundary was never rendered, for example the left menu boundary on the index,
        // admin, whatsnew and monitor pages, so the call is skipped.
        errorBoundary?.Recover();
    }

    /// <summary>
    /// Gets a value indicating whether the current page is the index page.
    /// </summary>
    private bool IsIndexPage
    {
        get
        {
            return NavigationManager.Uri.EndsWith(NavigationManager.BaseUri);
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current page is the index page for the Gobal Administrater.
    /// </summary>
    private bool IsIndexPageGobalAdmin
    {
        get
        {
            return NavigationManager.Uri.EndsWith(NavigationManager.BaseUri + "admin");
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current page is the index page for the Gobal Administrater in Dutch.
    /// </summary>
    private bool IsIndexPageGobalAdministratorBase
    {
        get
        {
            // Same exact suffix rule as the admin check, for the "beheer" path.
            return NavigationManager.Uri.EndsWith(NavigationManager.BaseUri + "beheer");
        }
    }

    /// <summary>
    /// Gets a value indicating whether the current page is the what's new page.
    /// </summary>
    private bool IsWhatsNewPage
    {
        get
        {
            // Same exact suffix rule, so a trailing slash or query string on "whatsnew" keeps the
            // side menu visible.
            return NavigationManager.Uri.EndsWith(NavigationManager.BaseUri + "whatsnew");
        }
    }

    /// <summary>
    /// Determines whether the current page is the health monitor page.
    /// </summary>
    private bool IsMonitorPage
    {
        get
        {
            // Compares the base-relative path with the trailing slash removed and ignoring case.
            // For example, "Monitor/" and "monitor" both match, while "monitor?x=1" does not,
            // because the query stays in the relative path.
            return string.Equals(
                NavigationManager.ToBaseRelativePath(NavigationManager.Uri).TrimEnd('/'),
                PageRouteConstants.GlobalAdminMonitorRoute.TrimStart('/'),
                StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Prefetches UI data on initialization.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var signedInUser = await UserService.GetSignedInUser();
        var users = await UserService.GetUsersBySignedInUser();
        // Links the signed-in account to its user record by comparing UserLoginAccountId with
        // ExternalUserId. FirstOrDefault yields null when no record matches, and the header then
        // shows no tenant name instead of failing.
        CurrentActiveUser = users.FirstOrDefault(u => u.UserLoginAccountId == signedInUser.ExternalUserId);
        base.OnInitialized();
    }

    /// <summary>
    /// Gets or sets the NavigationManager for the Main layout component.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
}
