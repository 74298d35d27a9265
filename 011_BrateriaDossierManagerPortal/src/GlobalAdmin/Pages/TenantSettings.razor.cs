/*
 * Settings page for one tenant with two tabs, workflows and dossier statuses. The active tab is
 * kept in the "tab" query parameter. It is read once on initialisation and rewritten on every
 * switch, so reloads and back/forward navigation restore the tab.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;

[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[Route("/admin/idptenant/{IdPTenantId:guid}/tenant/{TenantId:guid}/settings")]
public partial class TenantSettings : ComponentBase
{
    private string _activeTab = "workflows";
    private readonly List<TabItem> _tabs =
    [
        new()
        {
            Key = "workflows",
            Label = "Workflows",
        },
        new()
        {
            Key = "statusses",
            Label = "Dossier Statussen",
        }
    ];

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Parameter]
    public Guid TenantId { get; set; }

    [Parameter]
    public Guid IdPTenantId { get; set; }

    protected override void OnInitialized()
    {
        var uri = new Uri(NavigationManager.Uri);
        var query = System.Web.HttpUtility.ParseQueryString(uri.Query);

        // Without a "tab" parameter the page falls back to workflows. Any other value is kept as
        // given, even if it matches no tab key.
        _activeTab = query["tab"] ?? "workflows";
    }

    private void SwitchTab(string tabKey)
    {
        _activeTab = tabKey;

        // Update de URL zodat Back/Forward werkt
        var newUri = NavigationManager.GetUriWithQueryParameter("tab", tabKey);
        // Passing false navigates inside the app without a full page reload.
        NavigationManager.NavigateTo(newUri, false);
    }
}
