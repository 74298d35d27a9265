/*
 * Shows a tenant's dossier statuses and opens edit and delete dialogs for them. The parent pushes
 * rows in through LoadTenantStatuses, which replaces the list and re-renders. After each render
 * that has at least one row, the refreshTooltips script function is called. Editing and deleting
 * go through the shared DialogService, and refreshing is handed back to the parent through
 * RefreshStatusesCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.Common.Components.Table;

public partial class DossierStatusTable : ComponentBase
{
    [Parameter, EditorRequired]
    public Guid TenantId { get; set; }

    [Parameter, EditorRequired]
    public bool IsLoading { get; set; }

    [Parameter, EditorRequired]
    public EventCallback RefreshStatusesCallBack { get; set; }

    private readonly Func<Task> _refreshStatusesFunction;

    [Inject]
    private DialogService _dialogService { get; set; }

    [Inject]
    protected ITenantService TenantService { get; set; }

    [Inject]
    protected IJSRuntime JSRuntime { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    private List<DossierStatusViewModel> _statuses = [];

    public DossierStatusTable()
    {
        // RefreshStatuses is bound once here, so the same delegate instance is kept for the
        // component's lifetime.
        _refreshStatusesFunction = RefreshStatuses;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script call is skipped while the table is empty, including renders before any
        // statuses have been loaded.
        if (_statuses.Count > 0)
        {
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }
    }

    public void LoadTenantStatuses(List<DossierStatusViewModel> statuses)
    {
        _statuses = statuses;
        // A direct call from the parent is not a parameter change, so the component asks for its
        // own re-render.
        StateHasChanged();
    }

    private async Task RefreshStatuses()
    {
        await RefreshStatusesCallBack.InvokeAsync();
    }

    private void ShowEditStatusDialog(DossierStatusViewModel model)
    {
        // TenantId is set on the shared service before the dialog opens, so the dialog works
        // against this table's tenant.
        _dialogService.TenantId = TenantId;
        _dialogService.CreateDossierStatus(true, (int)model.DisplayType, model.Value, model.WithDate, model.Id);
    }

    private void ShowDeleteStatusDialog(Guid statusId)
    {
        _dialogService.DeleteDossierStatus(true, statusId);
    }
}
