/*
 * Admin landing page that lists identity-provider tenants for global admins. After the first
 * render it loads the signed-in user. A user who is an IdP tenant admin but not a global admin is
 * sent to the page of the IdP tenant owning their external tenant. A global admin gets the full
 * list, rendered as one card per entry. A checkbox flips the shared claim-logging setting and
 * reports the new value to the user service. A create dialog is shown through a nullable flag, and
 * closing it refetches the list.
 */
namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Brateria.DossierManager.Portal.Common.Components.Dialog;
    using Brateria.DossierManager.Portal.Core.Users.Services;
    using Brateria.DossierManager.Portal.Core.Users.ViewModels;
    using Brateria.DossierManager.Portal.Core.Authentication;
    using Brateria.DossierManager.Portal.Core.Constants;
    using Brateria.DossierManager.Portal.GlobalAdmin.Components;
    using Brateria.DossierManager.Portal.Common.Toast;
    using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;

    /// <summary>
    /// The route template has no leading slash.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("admin")]
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute(Roles = "IsGlobalAdmin")]
    public class TenantAccounts : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// A page-level checkbox reflects and toggles claim logging. The add button is wrapped in
        /// an AuthorizeView limited to IsGlobalAdmin. The tenant list is followed by the create
        /// dialog and a toast component whose reference is captured into _toast.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Tenant Accounts");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container-fluid");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "row mt-3 mb-4");
            __builder.AddMarkupContent(8, "<div class=\"col d-flex justify-content-start\"><h4 class=\"text-primary\">Alle tenants</h4></div>\r\n        ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "col d-flex justify-content-end");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "form-check");
            __builder.OpenElement(13, "input");
            __builder.AddAttribute(14, "class", "form-check-input me-2");
            __builder.AddAttribute(15, "type", "checkbox");
            // The ChangeEventArgs is ignored. ToggleUserClaims flips the stored setting, so the
            // new state always comes from the setting rather than from the checkbox value.
            __builder.AddAttribute(16, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
                                                                  ToggleUserClaims
            ));
            __builder.AddAttribute(17, "checked", 
                                                                                     IsUserClaimsEnabled()
            );
            // Stops the click from bubbling to handlers on enclosing elements.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 18, "onclick", true);
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n                ");
            __builder.AddMarkupContent(20, "<label class=\"form-check-label\">\r\n                    Enable user claims logging\r\n                </label>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(21, "\r\n     ");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(22);
            __builder.AddComponentParameter(23, "Roles", "IsGlobalAdmin");
            __builder.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "row d-flex");
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "col d-flex justify-content-end");
                __builder2.OpenComponent<Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton.EvviviaButton>(29);
                __builder2.AddComponentParameter(30, "OnButtonClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
                                                                       ShowCreateIdPTenantDialog
                ));
                __builder2.AddComponentParameter(31, "Icon", "bi-plus-circle");
                __builder2.AddComponentParameter(32, "ButtonText", "toevoegen");
                __builder2.AddComponentParameter(33, "ToolTip", "IdPTenant toevoegen");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
     // The list starts empty, so "no tenants" shows until the fetch replaces it. Example: the
     // initial list has Count 0, so the message renders; after a fetch returns three tenants,
     // three cards render instead. A null list renders neither branch.
     if (_tenantAccounts != null && _tenantAccounts.Count == 0)
    {
            __builder.AddMarkupContent(34, "<p class=\"text-muted fs-4\">Nog geen tenants...</p>");
    }
    else if (_tenantAccounts != null)
    {
        foreach (var t in _tenantAccounts)
        {
            __builder.OpenComponent<Brateria.DossierManager.Portal.GlobalAdmin.Components.TenantAccountCard>(35);
            __builder.AddComponentParameter(36, "IdPTenant", 
                                t
            );
            __builder.CloseComponent();
        }
    }
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.GlobalAdmin.Components.CreateIdPTenantDialog>(38);
            // True after the add button is clicked, and reset to null when the dialog reports that
            // it has closed.
            __builder.AddComponentParameter(39, "IsVisible", 
                               _showCreateIdPTenantDialog
            );
            __builder.AddComponentParameter(40, "CloseCallBack", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
                                                                                                             CreateIdPTenantDialogClosed
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(41, "\r\n\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo.RenviRo>(42);
            // Null until this component renders. OnAfterRenderAsync uses it null-conditionally.
            __builder.AddComponentReferenceCapture(43, (__value) => {
                             _toast = (Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo.RenviRo)__value;
            }
            );
            __builder.CloseComponent();
        }
 
    [Inject] private IIdPTenantService IdPTenantService { get; set; } = null!;

    [Inject] private ITenantService _tenantService { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private AuthenticationSettings _authenticationSettings { get; set; } = null!;

    /// <summary>
    /// Replaced wholesale by each fetch and never modified in place.
    /// </summary>
    private IReadOnlyCollection<IdPTenantViewModel> _tenantAccounts = new List<IdPTenantViewModel>();
    private UserLoginAccountViewModel? _user { get; set; }
    private RenviRo? _toast { get; set; }
    private bool? _showCreateIdPTenantDialog { get; set; }

    /// <summary>
    /// With no loaded user, or a user who is not a global admin, the list keeps its current
    /// contents.
    /// </summary>
    private async Task RefreshTenantAccounts()
    {
        if (_user is null)
        {
            return;
        }

        if (_user.IsGlobalAdmin)
        {
            _tenantAccounts = await IdPTenantService.GetIdPTenants();
            return;
        }
    }

    /// <summary>
    /// Read on every render, so the checkbox follows the shared AuthenticationSettings instance.
    /// </summary>
    private bool IsUserClaimsEnabled()
    {
        return _authenticationSettings.ShouldLogClaims;
    }

    private void ShowCreateIdPTenantDialog()
    {
        _showCreateIdPTenantDialog = true;
    }

    [Inject] private IUserService _userService { get; set; } = null!;

    /// <summary>
    /// The dialog's callback goes through an EventCallback, so this component re-renders after the
    /// refetch and a newly created IdP tenant shows up.
    /// </summary>
    private async Task CreateIdPTenantDialogClosed()
    {
        _showCreateIdPTenantDialog = null;
        await RefreshTenantAccounts();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _user = await _userService.GetSignedInUser();

            // Example: IsGlobalAdmin false and IsIdpTenantAdmin true fetches the tenant by
            // ExternalTenantId and navigates to the route built from its IdpTenantId. On a 401/403
            // the warning goes through the toast captured during this first render. Other
            // HttpRequestExceptions are caught with no message shown.
            if (!_user.IsGlobalAdmin && _user.IsIdpTenantAdmin)
            {
                try
                {
                    var tenant = await _tenantService.GetTenantById(_user.ExternalTenantId!.Value);
                    _navigationManager.NavigateTo(PageRouteConstants.GlobalAdminIdPTenantRouteWithId(tenant.IdpTenantId), replace: false, forceLoad: false);
                }
                catch (HttpRequestException e)
                {
                    if (e.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
                    {
                        _toast?.ShowWarning("U heeft niet de juiste rechten om deze tenant te bekijken.",
                            "Onjuiste rechten.");
                    }
                }
            }

            // A user with both roles skips the redirect and gets the list here. StateHasChanged is
            // needed because this runs after rendering.
            if (_user.IsGlobalAdmin)
            {
                await RefreshTenantAccounts();
                StateHasChanged();
            }
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// The setting is flipped first, and the new value is then passed on. Example: false becomes
    /// true, and ToggleLogUserClaims receives true. The returned Task is already completed.
    /// </summary>
    private Task ToggleUserClaims()
    {
        _authenticationSettings.ShouldLogClaims = !_authenticationSettings.ShouldLogClaims;
        _userService.ToggleLogUserClaims(_authenticationSettings.ShouldLogClaims);
        return Task.CompletedTask;
    }

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
    }
}
