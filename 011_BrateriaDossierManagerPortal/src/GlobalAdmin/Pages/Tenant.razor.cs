/*
 * Shows one tenant's users to users in either of two roles and lets them add users to that tenant.
 * After the first render it loads the tenant, then the tenant's users into the table captured by
 * reference, then the signed-in user. It then subscribes both refresh methods to the shared dialog
 * service's RefreshTenantAsync event, and Dispose removes them. HTTP 401/403 during a load shows a
 * warning toast and goes to the unauthorized page, while other HTTP failures go to the base URI.
 * Tenant ids reach the assign-user dialog through dialog-service properties that are set only for
 * the duration of that call.
 */
namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Authorization;
    using Brateria.DossierManager.Portal.Core.Users.Services;
    using Brateria.DossierManager.Portal.Core.Users.ViewModels;
    using Brateria.DossierManager.Portal.Common.Components.Dialog;
    using Brateria.DossierManager.Portal.Common.Components.Table;
    using Brateria.DossierManager.Portal.Common.Toast;

    /// <summary>
    /// The comma-separated Roles string admits a user in either role. The ":guid" constraints mean
    /// a URL whose segments are not GUIDs does not route to this page.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    [Microsoft.AspNetCore.Components.RouteAttribute("/admin/idptenant/{IdPTenantId:guid}/tenant/{TenantId:guid}")]
    public class Tenant : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
    /// <summary>
    /// Stays null until RefreshTenant succeeds. The heading reads it null-safely, and
    /// ShowAssignUserToTenantDialog throws while it is null.
    /// </summary>
    private TenantViewModel? _tenant;
    /// <summary>
    /// Set once during the first render pass. It decides whether the button for adding the
    /// signed-in user to this tenant is rendered.
    /// </summary>
    private UserLoginAccountViewModel? _signedInUser;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it exists only after the first
    /// render. RefreshTenantUsers throws while it is null, which is why loading starts in
    /// OnAfterRenderAsync.
    /// </summary>
    private TenantTable? _tenantTable;

    [Parameter] public Guid TenantId { get; set; }

    [Parameter] public Guid IdPTenantId { get; set; }

    [Inject] private ITenantService _tenantService { get; set; } = null!;

    [Inject] private DialogService _dialogService { get; set; } = null!;

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    [Inject] private IUserService _userService { get; set; } = null!;

    /// <summary>
    /// Passed to the table as IsLoading. It is true only while RefreshTenantUsers is fetching.
    /// </summary>
    private bool _usersLoading { get; set; }

    public bool AssignUserToTenantDialogShown { get; set; }

    [Inject] private ToastService _toastService { get; set; } = null!;

    /// <summary>
    /// With an empty TenantId nothing is fetched and _tenant keeps its previous value. Exceptions
    /// other than HttpRequestException propagate to the caller.
    /// </summary>
    private async Task RefreshTenant()
    {
        if (TenantId != Guid.Empty)
        {
            try
            {
                _tenant = await _tenantService.GetTenantById(TenantId);
            }
            catch (HttpRequestException e)
            {
                // The status is cast to int?, so a request that failed without a response
                // (StatusCode null) misses the pattern and falls through to the home-page
                // navigation. A 403 Forbidden matches and takes the unauthorized route.
                if ((int?)e.StatusCode is 401 or 403)
                {
                    _toastService.OpenWarningToast("U heeft niet de juiste rechten om deze tenant te bekijken.",
                        "Onjuiste rechten.");

                    NavigationManager.NavigateTo(NavigationManager.BaseUri + "unauthorized",
                        replace: false, forceLoad: false);
                    return;
                }

                NavigationManager.NavigateTo(NavigationManager.BaseUri, replace: false, forceLoad: false);
            }
        }
    }

    /// <summary>
    /// The IdP tenant id comes from the loaded tenant, not from the IdPTenantId route parameter, so
    /// the tenant must have loaded first.
    /// </summary>
    public async Task ShowAssignUserToTenantDialog()
    {
        if (_dialogService.AssignUserToTenantDialog is null)
        {
            throw new InvalidOperationException("Ref to AssignUserToTenantDialog is required!");
        }

        if (_tenant is null)
        {
            throw new InvalidOperationException("Ref to _tenant is required!");
        }

        // The dialog service is shared, so the ids are handed over through its properties. They
        // are cleared only after the awaited call has finished.
        _dialogService.TenantId = TenantId;
        _dialogService.IdpTenantId = _tenant.IdpTenantId;

        await _dialogService.AssignUserToTenant(value: true);

        // Reset after function call
        _dialogService.TenantId = null;
        _dialogService.IdpTenantId = null;

        AssignUserToTenantDialogShown = true;
    }


    /// <summary>
    /// Refreshes users without a call to GET the tenant again; faster.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    private async Task RefreshTenantUsers()
    {
        // Set before the fetch so the table shows its loading state. The finally block clears it
        // again on success, on the 401/403 return and on the fallback navigation.
        _usersLoading = true;

        if (_tenantTable is null)
        {
            throw new InvalidOperationException("Ref to _tenantTable is required!");
        }

        try
        {
            // The result is materialized into a list before being handed to the table.
            var users = (await _tenantService.GetUsersByTenantId(TenantId)).ToList();

            _tenantTable.LoadTenantUsers(users);
        }
        catch (HttpRequestException e)
        {
            if ((int?)e.StatusCode is 401 or 403)
            {
                _toastService.OpenWarningToast("U heeft niet de juiste rechten om deze tenant te bekijken.",
                    "Onjuiste rechten.");

                NavigationManager.NavigateTo(NavigationManager.BaseUri + "unauthorized",
                    replace: false, forceLoad: false);
                return;
            }

            NavigationManager.NavigateTo(NavigationManager.BaseUri, replace: false, forceLoad: false);
        }
        finally
        {
            _usersLoading = false;
            // InvokeAsync runs the re-render on the renderer's synchronization context. This
            // matters when the method is triggered by the dialog service's event or by the table's
            // callback rather than by this component's own lifecycle.
            await InvokeAsync(StateHasChanged);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The tenant is loaded before the users, and both are loaded before the handlers are
            // attached, so an event cannot race the initial load.
            await RefreshTenant();
            await RefreshTenantUsers();

            _signedInUser = await _userService.GetSignedInUser();
            // Both handlers are added on every first render and removed in Dispose when the page
            // is left. On refresh the tenant is fetched again before its user list is reloaded.
            _dialogService.RefreshTenantAsync += RefreshTenant;
            _dialogService.RefreshTenantAsync += RefreshTenantUsers;

            // State changed after the first render, and OnAfterRenderAsync does not re-render on
            // its own. Without this call the tenant name and the self-add button would not appear.
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Removing a handler that was never added is a no-op for delegates, so disposing before the
    /// first render completes does no harm.
    /// </summary>
    public void Dispose()
    {
        _dialogService.RefreshTenantAsync -= RefreshTenant;
        _dialogService.RefreshTenantAsync -= RefreshTenantUsers;
    }


    /// <summary>
    /// Does nothing when no signed-in user is loaded. Any exception from CreateUser is caught and
    /// shown as an error toast, so none escapes this async void handler. The user gets the
    /// administrator, coordinator and handler roles, with read-only false.
    /// </summary>
    private async void CreateUserForSignedInUser()
    {
        if (_signedInUser is not null)
        {
            try
            {
                await _userService.CreateUser(
                    _signedInUser.UserLoginAccountId,
                    TenantId,
                    isTenantAdministrator: true,
                    isTenantCoordinator: true,
                    isTenantHandler: true,
                    isTenantReadOnly: false);

                _toastService.OpenSuccessToast("De gebruiker met alle rechten is succesvol aan de tenant toegekend!", "Gebruiker toegekend");
            }
            catch (Exception)
            {
                _toastService.OpenErrorToast("Er is een fout opgetreden tijdens het toekennen van de gebruiker met alle rechten, probeer het opnieuw!", "Gebruikers toekennen mislukt");
            }
        }
    }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Tenant gebruikers");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container-fluid");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "row mt-3 mb-4");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "col d-flex justify-content-start ps-0");
            __builder.OpenElement(10, "h4");
            __builder.AddAttribute(11, "class", "text-primary");
            __builder.AddContent(12, "Alle gebruikers voor ");
            // Null-conditional, so the heading renders without a name until the tenant has loaded.
            __builder.AddContent(13, _tenant?.TenantName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n\t\t");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "col d-flex justify-content-end");
            __builder.OpenComponent<Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton.EvviviaButton>(17);
            __builder.AddComponentParameter(18, "Colour", Brateria.DossierManager.Portal.ComponentLibrary.Styles.Colour.Primary);
            __builder.AddComponentParameter(19, "OnButtonClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ShowAssignUserToTenantDialog));
            __builder.AddComponentParameter(20, "Icon", "bi bi-person-plus");
            __builder.AddComponentParameter(21, "ButtonText", "Gebruiker toevoegen aan Tenant");
            __builder.AddComponentParameter(22, "ToolTip", "Voeg gebruiker toe");
            __builder.CloseComponent();
            __builder.CloseElement();
     if (_signedInUser is not null)
    {
        // The self-add button appears only for a signed-in user whose ExternalTenantId is null.
        if (_signedInUser.ExternalTenantId is null)
        {
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "col d-flex justify-content-end");
            __builder.OpenComponent<Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton.EvviviaButton>(25);
            __builder.AddComponentParameter(26, "OnButtonClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
            CreateUserForSignedInUser));
            __builder.AddComponentParameter(27, "Icon", "bi-plus-circle");
            __builder.AddComponentParameter(28, "ButtonText", "Gebruiker " + _signedInUser.UserName + " toevoegen als user met alle rechten");
            __builder.AddComponentParameter(29, "ToolTip", "Voeg gebruiker toe");
            __builder.CloseComponent();
            __builder.CloseElement();
        } 
    }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n");
            __builder.OpenElement(31, "div");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Common.Components.Table.TenantTable>(32);
            __builder.AddComponentParameter(33, "IsLoading", 
                                   _usersLoading
            );
            __builder.AddComponentParameter(34, "TenantId", 
                                                      TenantId
            );
            // Lets the table itself trigger a reload of the users through the same method the
            // dialog event uses.
            __builder.AddComponentParameter(35, "RefreshUsersCallBack", 
                                                                            EventCallback.Factory.Create(this, RefreshTenantUsers)
            );
            // Supplies the _tenantTable reference that RefreshTenantUsers requires.
            __builder.AddComponentReferenceCapture(36, (__value) => {
                                                _tenantTable = (Brateria.DossierManager.Portal.Common.Components.Table.TenantTable)__value;
            }
            );
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
