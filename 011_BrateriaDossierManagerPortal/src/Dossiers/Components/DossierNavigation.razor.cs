using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
public partial class DossierNavigation : ComponentBase, IDisposable
{
    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    protected IDossierService DossierService { get; set; } = default!;
    
    [Parameter]
    public EventCallback<int> ShowCreateExportDialogCallBack { get; set; }

    private int _dossierId;

    /// <summary>
    /// Gets the dossier ID from the current navigation URI.
    /// </summary>
    /// <returns>The dossier ID as an integer, or 0 if the URI is not a dossier route.</returns>
    private int GetDossierIdFromNavigationManager()
    {
        // Get the current URI from the NavigationManager
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);

        // Split the URI path into segments
        var baseList = uri.Segments;

        // Check if there are more than two segments and if the second one is 'dossier'
        if (baseList.Length > 2 && baseList[1].Equals("dossier/", StringComparison.OrdinalIgnoreCase))
        {
            // Uri.Segments keeps each trailing slash, so "/dossier/42/documents" yields "/",
            // "dossier/", "42/", "documents" and the trim leaves "42". A non-numeric segment makes
            // int.Parse throw a FormatException.
            var result = baseList[2].TrimEnd('/');
            return int.Parse(result, new CultureInfo("nl-NL"));
        }

        // Return 0 as a fallback if the required segments are missing
        return 0;
    }
    
    /// <summary>
    /// The id is read at initialization and again on every location change. Renders reuse the stored
    /// value, and every link below is built from it, with 0 when the route is not a dossier route.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _dossierId = GetDossierIdFromNavigationManager();
        NavigationManager.LocationChanged += OnLocationChanged;
        return Task.CompletedTask;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _dossierId = GetDossierIdFromNavigationManager();
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        NavigationManager.LocationChanged -= OnLocationChanged;
    }

    /// <summary>
    /// Sequence numbers are fixed constants so the renderer's diff can match each frame between
    /// renders. Items added between existing ones need numbers that do not clash.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "flex-column");

        AddNavItem(builder, 2, PageRouteConstants.DossierRouteWithId(_dossierId), NavLinkMatch.All,
            "Bekijk de voortgang", "bi-graph-up-arrow", "Voortgang");
        AddNavItem(builder, 3, PageRouteConstants.DossierDocumentsRouteWithId(_dossierId), NavLinkMatch.Prefix,
            "Open het documentoverzicht", "bi-file-earmark-text", "Documenten");
        AddNavItem(builder, 4, PageRouteConstants.DossierSubsetsRouteWithId(_dossierId), NavLinkMatch.All,
            "Beheer en bekijk subsets", "bi-folder", "Subsets");
        AddNavItem(builder, 5, PageRouteConstants.DossierEmailClusterRouteWithDossierId(_dossierId), NavLinkMatch.All,
            "Bekijk gerelateerde e-mails", "bi-envelope", "E-mails");

        // The settings link appears only for administrators and coordinators, although the class
        // also admits handlers and read-only users.
        builder.OpenComponent<AuthorizeView>(6);
        builder.AddAttribute(7, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
        builder.AddAttribute(8, "ChildContent", (RenderFragment<AuthenticationState>)(context => childBuilder =>
            AddNavItem(childBuilder, 0, PageRouteConstants.DossierInventorySettingsRouteWithId(_dossierId), NavLinkMatch.All,
                "Beheer de dossierinstellingen", "bi-gear", "Instellingen")));
        builder.CloseComponent();

        AddNavItem(builder, 9, PageRouteConstants.DossierCommentsDocumentsRouteWithId(_dossierId), NavLinkMatch.All,
            "Bekijk documenten met opmerkingen", "bi-chat-left-text", "Opmerkingen");

        builder.AddMarkupContent(10, "<div class=\"divider\"></div>");

        builder.OpenComponent<DossierInfo>(11);
        builder.AddAttribute(12, "DossierId", _dossierId);
        builder.AddAttribute(13, "ShowCreateExportDialogCallBack",
            EventCallback.Factory.Create<int>(this, ShowCreateExportDialogCallBack));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Each item sits in its own region, so its inner sequence numbers restart at 0 without
    /// clashing with the caller's numbers. The AuthorizeView child content relies on this when it
    /// uses region 0.
    /// </summary>
    private static void AddNavItem(RenderTreeBuilder builder, int region, string href, NavLinkMatch match,
        string title, string icon, string text)
    {
        builder.OpenRegion(region);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nav-item px-3");
        builder.OpenComponent<NavLink>(2);
        builder.AddAttribute(3, "class", "nav-link px-3");
        builder.AddAttribute(4, "href", href);
        builder.AddAttribute(5, "Match", match);
        builder.AddAttribute(6, "data-bs-toggle", "tooltip");
        builder.AddAttribute(7, "data-bs-placement", "top");
        builder.AddAttribute(8, "data-bs-title", title);
        // The icon and text are inserted as raw markup without HTML encoding, so callers must pass
        // markup-safe values.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(0, $"<i class=\"{icon} fs-4 me-3\"></i>{text}")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
