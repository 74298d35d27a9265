/*
 * Renders the global admin side navigation for users in either admin role, and builds its links
 * from ids read out of the current URL. The IdP tenant id is parsed at initialisation and again on
 * every location change, and Dispose removes that handler. The tenant-level sub-navigation appears
 * only when the URL has the idptenant/{guid}/tenant/{guid} shape, and that check also fills
 * _tenantId. When the URL has no IdP tenant id, Guid.Empty is passed to the link and the child
 * components.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.GlobalAdmin.Pages;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public class GlobalAdminNavigation : ComponentBase, IDisposable
{
    [Inject]
    protected NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    protected IDossierService DossierService { get; set; } = null!;

    private Guid _tenantId = Guid.Empty;
    private Guid _idPTenantId = Guid.Empty;

    /// <summary>
    /// Parses the URL again each time it is read, and as a side effect can overwrite _tenantId.
    /// </summary>
    private bool IsIdpTenantAdminPage => GetIsIdpTenantAdminPage();

    private Guid GetIdPTenantIdFromNavigationManager()
    {
        var currentUri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var segments = currentUri.Segments;

        // Uri.Segments keep their trailing slash and index 0 is "/". For /x/idptenant/{guid}/ the
        // segments are "/", "x/", "idptenant/" and "{guid}/", a length of 4 with the id at index
        // 3. A fourth segment that is not a GUID makes the Guid constructor throw.
        if (segments.Length > 3 && segments[2].Equals("idptenant/", StringComparison.OrdinalIgnoreCase))
        {
            var idpTenantId = segments[3].TrimEnd('/');
            return new Guid(idpTenantId);
        }

        return default;
    }

    private bool GetIsIdpTenantAdminPage()
    {
        var currentUri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var segments = currentUri.Segments;

        // Needs at least /x/idptenant/{guid}/tenant/{guid}, which is six segments. On a successful
        // parse the out argument writes the second GUID into _tenantId; a failed parse of that
        // segment sets it to Guid.Empty.
        if (segments.Length >= 6 &&
            Guid.TryParse(segments[3].TrimEnd('/'), out _) &&
            segments[2].Equals("idptenant/", StringComparison.OrdinalIgnoreCase) &&
            Guid.TryParse(segments[5].TrimEnd('/'), out _tenantId) &&
            segments[4].Equals("tenant/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Read at initialisation and again on every location change, so navigating to another IdP
    /// tenant while this component stays mounted picks up the new id.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _idPTenantId = GetIdPTenantIdFromNavigationManager();
        NavigationManager.LocationChanged += OnLocationChanged;

        return Task.CompletedTask;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _idPTenantId = GetIdPTenantIdFromNavigationManager();
        // The event can fire outside the renderer's synchronisation context, so the re-render goes
        // through InvokeAsync and the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribing stops NavigationManager from holding this component and calling it after
        // it has been removed.
        NavigationManager.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthorizeView>(0);
        // AuthorizeView shows the content when the user is in any one of these comma-separated
        // roles.
        builder.AddComponentParameter(1, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
        builder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
        {
            content.OpenElement(3, "nav");
            content.AddAttribute(4, "class", "flex-column");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "nav-item px-3");
            content.OpenComponent<NavLink>(9);
            content.AddComponentParameter(10, "class", "nav-link px-3");
            content.AddComponentParameter(11, "href", PageRouteConstants.GlobalAdminIdPTenantRouteWithId(_idPTenantId));
            content.AddComponentParameter(12, "Match", NavLinkMatch.Prefix);
            content.AddAttribute(13, "ChildContent", (RenderFragment)(link =>
            {
                link.AddMarkupContent(14, "<i class=\"person-workspace fs-6 me-2\"></i>Tenants\r\n\t\t\t");
            }));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(15, "\r\n\r\n        <div class=\"divider\"></div>\r\n\r\n        ");
            content.OpenComponent<TenantAccountInfo>(16);
            content.AddComponentParameter(17, "IdPTenantId", _idPTenantId);
            content.CloseComponent();
            content.CloseElement();
            // Evaluated before _tenantId is passed below, so the child gets the id parsed from the
            // current URL.
            if (IsIdpTenantAdminPage)
            {
                content.OpenComponent<IdpTenantAdminNavigation>(18);
                content.AddComponentParameter(19, "IdPTenantId", _idPTenantId);
                content.AddComponentParameter(20, "TenantId", _tenantId);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
