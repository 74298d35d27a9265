/*
 * Renders a left-hand menu area that picks which section navigation to show by comparing the
 * current URI against fixed path prefixes under the base URI. It re-renders whenever the browser
 * location changes. It subscribes to location changes in OnInitialized and unsubscribes in
 * Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Brateria.DossierManager.Portal.TenantAdmin.Pages;
using Brateria.DossierManager.Portal.Users.Pages;

namespace Brateria.DossierManager.Portal.Common.Navigation;

public class LeftNavMenu : ComponentBase, IDisposable
{
    [Parameter]
    public EventCallback<int> ShowCreateExportDialogCallBack { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// With a base URI ending in a slash, both dossier/12 and dossiers match, because only the
    /// prefix is tested.
    /// </summary>
    private bool IsDossierPage => NavigationManager.Uri.StartsWith(NavigationManager.BaseUri + "dossier");

    private bool IsGlobalAdminPage => NavigationManager.Uri.StartsWith(NavigationManager.BaseUri + "admin");

    private bool IsTenantAdminPage => NavigationManager.Uri.StartsWith(NavigationManager.BaseUri + "beheer");

    private bool IsUserProfilePage => NavigationManager.Uri.StartsWith(NavigationManager.BaseUri + "notifications");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class");
        builder.AddAttribute(2, "b-gubvz5aoxh");

        // The four prefixes differ from their first character, so at most one branch renders. Any
        // other page leaves the div empty.
        if (IsDossierPage)
        {
            builder.OpenComponent<DossierNavigation>(3);
            // Forwards the parent's export-dialog callback so the dossier navigation can raise it.
            builder.AddComponentParameter(4, nameof(DossierNavigation.ShowCreateExportDialogCallBack),
                EventCallback.Factory.Create<int>(this, ShowCreateExportDialogCallBack));
            builder.CloseComponent();
        }

        if (IsGlobalAdminPage)
        {
            builder.OpenComponent<GlobalAdminNavigation>(5);
            builder.CloseComponent();
        }

        if (IsTenantAdminPage)
        {
            builder.OpenComponent<TenantAdminNavigation>(6);
            builder.CloseComponent();
        }

        if (IsUserProfilePage)
        {
            builder.OpenComponent<UserNavigation>(7);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Without this subscription the menu would keep the section chosen at first render after
        // in-app navigation.
        NavigationManager.LocationChanged += OnLocationChanged;
        base.OnInitialized();
    }

    private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
    {
        // The event may fire outside the renderer's context, so the re-render is dispatched
        // through InvokeAsync. It re-evaluates the prefix properties.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Detaches the handler so the navigation manager no longer holds this component or calls
        // it after disposal.
        NavigationManager.LocationChanged -= OnLocationChanged;
    }
}
