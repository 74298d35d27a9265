/*
 * Blazor page that lists the tenants belonging to the identity-provider tenant given by
 * IdPTenantId. After the first render it loads the signed-in user and the tenant list, and
 * RefreshTenants reloads the list whenever the create or rename dialog closes. A 401 or 403 while
 * loading shows a warning and force-loads the unauthorized page, while other HTTP failures
 * force-load the base URI. The signed-in user can also be added to a tenant unless an existing
 * user there already matches their login account.
 */
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;
#pragma warning disable 8618

public partial class Tenants : ComponentBase
{
    /// <summary>
    /// Scopes the tenant lookup and is part of the route built when opening a tenant.
    /// </summary>
    [Parameter] public Guid IdPTenantId { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }
    [Inject] private ITenantService _tenantService { get; set; }
    [Inject] private IUserService _userService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }

    private RenviRo _toast;
    [Inject] private ToastService _toastService { get; set; }

    private List<TenantViewModel> _tenants = [];
    private bool _isLoading;
    private UserLoginAccountViewModel? _signedInUser;
    /// <summary>
    /// Null means the dialog is hidden; it is set to true to open and back to null on close.
    /// </summary>
    private bool? _showCreateTenantDialog;
    private bool? _showEditTenantNameDialog;
    /// <summary>
    /// Component reference bound from the markup; ShowEditTenantNameDialog throws if it is not yet
    /// assigned.
    /// </summary>
    private EditTenantNameDialog _editTenantNameDialog;

    private async Task RefreshTenants()
    {
        // The finally block resets this on every path, including the early return after
        // redirecting.
        _isLoading = true;
        try
        {
            var tenants = await _tenantService.GetTenantsByIdPTenantId(IdPTenantId);
            _tenants = tenants.ToList();
        }
        catch (HttpRequestException httpEx)
        {
            if (httpEx.StatusCode == HttpStatusCode.Unauthorized || httpEx.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService.OpenWarningToast("U heeft niet de juiste rechten om de virtuele tenants te bekijken.",
                    "Onjuiste rechten.");
                // Passing true forces a full page load rather than client-side routing.
                NavigationManager.NavigateTo(NavigationManager.BaseUri + "unauthorized", true);
                return;
            }

            // Other HTTP errors go to the base URI; exceptions that are not HttpRequestException
            // propagate unhandled.
            NavigationManager.NavigateTo(NavigationManager.BaseUri, true);
        }

        finally
        {
            _isLoading = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _signedInUser = await _userService.GetSignedInUser();
            await RefreshTenants();
            // Needed because the data arrives after the first render; the re-render has
            // firstRender false, so it loads only once.
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private void GoToTenant(Guid tenantId)
    {
        _navigationManager.NavigateTo(PageRouteConstants.GlobalAdminTenantRouteWithId(IdPTenantId, tenantId), true);
    }

    private void ShowCreateTenantDialog()
    {
        _showCreateTenantDialog = true;
    }

    private async Task CreateTenantDialogClosed()
    {
        _showCreateTenantDialog = null;
        await RefreshTenants();
    }

    private async Task ShowEditTenantNameDialog(Guid tenantId)
    {
        if (_editTenantNameDialog == null)
        {
            throw new InvalidOperationException("Ref to _editTenantNameDialog is required!");
        }

        // The tenant is loaded before the flag is set, so the dialog opens with its data.
        await _editTenantNameDialog.LoadTenant(tenantId);

        _showEditTenantNameDialog = true;
    }

    private async Task EditTenantNameDialogClosed()
    {
        _showEditTenantNameDialog = null;
        await RefreshTenants();
    }

    private async void CreateUserForSignedInUser(Guid tenantId)
    {
        if (_signedInUser != null)
        {
            try
            {
                var users = await _tenantService.GetUsersByTenantId(tenantId);
                // A match ends the method silently, with no toast.
                var signedInUserIsAlreadyLinked = users.Any(u => u.ExternalUserId == _signedInUser.UserLoginAccountId);
                if (signedInUserIsAlreadyLinked)
                    return;

                await _userService.CreateUser(_signedInUser.UserLoginAccountId, tenantId, true, true, true, false);
                // Refreshes the cached signed-in user after the new user is linked.
                await _userService.SetSignedInUserCache();
                _toast.ShowSuccess("Gebruiker succesvol toegevoegd.", "Toevoegen gebruiker gelukt");
            }
            catch (Exception)
            {
                // Any failure in the lookup, creation or cache refresh ends up here.
                _toast.ShowError("Er is een fout opgetreden tijdens het toevoegen van de gebruiker.",
                    "Toevoegen gebruiker mislukt");
            }
        }
    }
}
