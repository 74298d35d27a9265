/*
 * Code-behind for a table of a tenant's groups. The parent pushes rows in through
 * LoadTenantGroups, which re-renders the component, and each render with rows then asks JavaScript
 * to refresh tooltips. Row actions open the role or delete dialog through the shared
 * DialogService, and refresh requests go back to the parent through RefreshGroupsCallBack.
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

namespace Brateria.DossierManager.Portal.Common.Components.Table;

public partial class GroupTable : ComponentBase
{
    [Parameter, EditorRequired]
    public Guid TenantId { get; set; }

    [Parameter, EditorRequired]
    public bool IsLoading { get; set; }

    [Parameter, EditorRequired]
    public EventCallback RefreshGroupsCallBack { get; set; }

    [Inject] DialogService _dialogService { get; set; }

    [Inject] protected ITenantService TenantService { get; set; } = null!;
    [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = null!;


    /// <summary>
    /// Starts empty, so OnAfterRenderAsync skips the tooltip call until rows arrive;
    /// LoadTenantGroups replaces the list reference rather than copying it.
    /// </summary>
    private List<GroupViewModel> _groups = new();

    private readonly Func<Task> _refreshTenantGroupFunction;

    public GroupTable()
    {
        // Bound once here, so the readonly field holds a single delegate that forwards to the
        // parent's RefreshGroupsCallBack.
        this._refreshTenantGroupFunction = RefreshTenantGroups;
    }


    /// <summary>
    /// Runs after every render, not only the first; the JavaScript call is skipped while the list
    /// is empty, for example before LoadTenantGroups is first called.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(_groups.Count > 0)
        {
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    public void LoadTenantGroups(List<GroupViewModel> groups)
    {
        _groups = groups;
        // Needed because rows arrive through a plain method call rather than a parameter change,
        // which would not trigger a re-render by itself.
        StateHasChanged();
    }

    private async Task RefreshTenantGroups()
    {
        await RefreshGroupsCallBack.InvokeAsync();
    }

    private void OpenRoleDialog(GroupViewModel model)
    {
        if (_dialogService.SetGroupRolesDialog == null)
        {
            throw new InvalidOperationException("Ref to SetGroupRolesDialog is required!");
        }

        _dialogService.GroupId = model.GroupId;
        // Null role flags are passed as false, so a group whose IsReadOnly is null opens as not
        // read-only.
        _dialogService.SetGroupRoles(true, model.IsTenantAdministrator ?? false, model.IsTenantCoordinator ?? false,
            model.IsTenantHandler ?? false, model.IsReadOnly ?? false);
        // The id lives on the shared service only for the duration of the call, so a later dialog
        // opened elsewhere does not see this group's id.
        _dialogService.GroupId = null;
    }

    private void OpenDeleteDialog(GroupViewModel model)
    {
        if (_dialogService.SetGroupRolesDialog == null)
        {
            throw new InvalidOperationException("Ref to SetGroupRolesDialog is required!");
        }

        _dialogService.GroupId = model.GroupId;
        _dialogService.DeleteGroup(true);
        _dialogService.GroupId = null;
    }
}
