/*
 * Card that navigates to the global-admin page of its IdP tenant, building the route from that
 * tenant's id.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public partial class TenantAccountCard :ComponentBase
{
    [Inject]
    protected NavigationManager navigationManager { get; set; }
    [Parameter]
    [EditorRequired]
    public IdPTenantViewModel IdPTenant { get; set; }

    void GoToTenantAccount()
    {
        // Passing false keeps navigation client-side without a full reload. IdPTenant must be set,
        // or reading its id throws.
        navigationManager.NavigateTo(PageRouteConstants.GlobalAdminIdPTenantRouteWithId(IdPTenant.IdPTenantId), false);
    }
}
