/*
 * Page code that loads one tenant by TenantId and then fills a dossier status table for that
 * tenant. Both loads run only after the first render, because the table reference is bound during
 * rendering and RefreshStatuses refuses to run without it. If the tenant cannot be fetched, the
 * page navigates away and the statuses are not loaded. After a successful first load, both refresh
 * methods are subscribed to the dialog service's RefreshTenantAsync, so dialogs can trigger
 * reloads, and Dispose removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Table;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;

public partial class DossierStatuses : ComponentBase, IDisposable
{
    [Parameter]
    public Guid TenantId { get; set; }

    [Parameter]
    public Guid? IdpTenantId { get; set; }

    [Inject]
    private DialogService _dialogService { get; set; } = null!;

    [Inject]
    private IUserService _userService { get; set; } = null!;

    [Inject]
    private IDossierStatusService _statusService { get; set; } = null!;

    [Inject]
    private ITenantService _tenantService { get; set; } = null!;

    private bool _statusesLoading { get; set; } = false;
    /// <summary>
    /// Stays null until RefreshTenant succeeds. OnAfterRenderAsync and RefreshStatuses use that
    /// null as the signal that the tenant is unavailable.
    /// </summary>
    private TenantViewModel _tenant = null!;
    private DossierStatusTable _statusesTable = null!;
    public bool AssignGroupToTenantDialog { get; set; } = false;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ToastService _toastService { get; set; } = null!;

    private async Task RefreshTenant()
    {
        // An empty TenantId skips the lookup, so _tenant keeps whatever value it had.
        if (TenantId != Guid.Empty)
        {
            try
            {
                _tenant = await _tenantService.GetTenantById(TenantId);
            }
            catch (HttpRequestException ex)
            {
                // Missing rights send the user to the unauthorized page with a warning toast. Any
                // other HTTP failure returns to the base URI. Exceptions that are not
                // HttpRequestException propagate to the caller.
                if (ex.StatusCode == HttpStatusCode.Unauthorized || ex.StatusCode == HttpStatusCode.Forbidden)
                {
                    _toastService.OpenWarningToast("U heeft niet de juiste rechten om deze tenant op te halen.", "Onjuiste rechten.");
                    NavigationManager.NavigateTo(NavigationManager.BaseUri + "unauthorized", false);
                    return;
                }
                NavigationManager.NavigateTo(NavigationManager.BaseUri, false);
            }
        }
    }

    private void ShowCreateStatusDialog()
    {
        // The dialog service holds the tenant id, so it must be set before the create dialog is
        // opened.
        _dialogService.TenantId = TenantId;
        _dialogService.CreateDossierStatus(true);
    }

    private async Task RefreshStatuses()
    {
        _statusesLoading = true;

        // The table reference only exists after the component has rendered. Calling this earlier
        // fails fast instead of dereferencing null.
        if (_statusesTable == null)
        {
            throw new InvalidOperationException("Ref to _tenantTable is required!");
        }

        if (_tenant == null!)
        {
            throw new InvalidOperationException("Ref to _tenant is required!");
        }

        try
        {
            var statuses = await _statusService.GetAllDossierUserStatuses(TenantId);

            _statusesTable.LoadTenantStatuses(statuses.ToList());
        }
        catch (HttpRequestException)
        {
            // On a failed fetch the table keeps its previous rows, and only the toast reports the
            // error.
            _toastService.OpenErrorToast("Er is een fout opgetreden tijdens het ophalen van de statussen, probeer het opnieuw!", "Statussen ophalen mislukt");
        }

        _statusesLoading = false;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await RefreshTenant();
            // The tenant lookup ran for a real id but left _tenant null, meaning RefreshTenant
            // already navigated away. Loading statuses would then throw, so it stops here.
            if (TenantId != Guid.Empty && _tenant == null!)
            {
                return;
            }
            await RefreshStatuses();

            // The handlers are registered only after the first successful load, so
            // dialog-triggered refreshes never run before the table and tenant exist.
            _dialogService.RefreshTenantAsync += RefreshTenant;
            _dialogService.RefreshTenantAsync += RefreshStatuses;

            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    public void Dispose()
    {
        // Unsubscribing both handlers stops the dialog service from calling into this page after
        // it has been disposed.
        _dialogService.RefreshTenantAsync -= RefreshTenant;
        _dialogService.RefreshTenantAsync -= RefreshStatuses;
    }
}
