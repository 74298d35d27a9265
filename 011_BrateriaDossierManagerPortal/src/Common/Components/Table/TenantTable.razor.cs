/*
 * Code-behind for a table of a tenant's users. The parent pushes rows in through LoadTenantUsers,
 * which re-renders the component, and each render with rows then asks JavaScript to refresh
 * tooltips. Row actions open the role or remove dialog through the shared DialogService, placing
 * the user's login account id on it only while the dialog is being opened, and refresh requests go
 * back to the parent through RefreshUsersCallBack.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Table;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.Common.Components.Table;

public partial class TenantTable : ComponentBase
{
    [Parameter, EditorRequired]
    public Guid TenantId { get; set; }

    [Parameter, EditorRequired]
    public bool IsLoading { get; set; }

    [Parameter, EditorRequired]
    public EventCallback RefreshUsersCallBack { get; set; }

    [Inject] DialogService _dialogService { get; set; }

    [Inject] protected ITenantService TenantService { get; set; } = null!;
    [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Starts empty, so OnAfterRenderAsync skips the tooltip call until rows arrive;
    /// LoadTenantUsers replaces the list reference rather than copying it.
    /// </summary>
    private List<UserViewModel> _users = new();

    private readonly Func<Task> _refreshTenantUserFunction;

    public TenantTable()
    {
        // Bound once here, so the readonly field holds a single delegate that forwards to the
        // parent's RefreshUsersCallBack.
        this._refreshTenantUserFunction = RefreshTenantUsers;
    }


    /// <summary>
    /// Runs after every render, not only the first; the JavaScript call is skipped while the list
    /// is empty, for example before LoadTenantUsers is first called.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(_users.Count > 0)
        {
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    public void LoadTenantUsers(List<UserViewModel> users)
    {
        _users = users;
        // Needed because rows arrive through a plain method call rather than a parameter change,
        // which would not trigger a re-render by itself.
        StateHasChanged();
    }

    private async Task RefreshTenantUsers()
    {
        await RefreshUsersCallBack.InvokeAsync();
    }

    private void OpenRoleDialog(UserViewModel model)
    {
        if (_dialogService.SetUserRolesDialog == null)
        {
            throw new InvalidOperationException("Ref to SetUserRolesDialog is required!");
        }

        _dialogService.UserId = model.UserLoginAccountId;
        // Null role flags are passed as false, so a user whose IsTenantHandler is null opens
        // without the handler role.
        _dialogService.SetUserRoles(true, model.IsTenantAdministrator ?? false, model.IsTenantCoordinator ?? false,
            model.IsTenantHandler ?? false, model.IsReadOnly ?? false);
        // Cleared straight after the call so the shared service does not keep this user's id for a
        // later dialog.
        _dialogService.UserId = null;
    }

    private void OpenRemoveDialog(UserViewModel model)
    {
        if (_dialogService.RemoveUserDialog == null)
        {
            throw new InvalidOperationException("Ref to RemoveUserDialog is required!");
        }

        _dialogService.UserId = model.UserLoginAccountId;
        // The dialog is loaded with the user's id and name before RemoveUser is called, so it
        // already holds that user's data when it is opened.
        _dialogService.RemoveUserDialog.LoadUser(model.UserLoginAccountId, model.UserName);
        _dialogService.RemoveUser(true, model.UserName);
        _dialogService.UserId = null;
    }
}
