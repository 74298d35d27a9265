/*
 * Loads one IdP tenant account and sends the user to the base URI when loading fails. After the
 * first render, or whenever the IdPTenantId parameter changes, OnAfterRenderAsync calls
 * RefreshTenantAccount. A 401 or 403 response also shows a warning toast.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public partial class TenantAccountInfo
{
    [Parameter]
    [EditorRequired]
    public Guid IdPTenantId { get; set; }

    private IdPTenantViewModel _tenantAccount;
    /// <summary>
    /// Holds the id of the last load that was started. Each render compares it with IdPTenantId to
    /// spot a parameter change.
    /// </summary>
    private Guid _loadedIdPTenantId;
    private RenviRo _toast;

    [Inject]
    private IIdPTenantService IdPTenantService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Loading waits until after the first render so the RenviRo reference exists before a
    /// warning may be shown. A new IdPTenantId while mounted loads that tenant's account.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender || _loadedIdPTenantId != IdPTenantId)
        {
            // Set before the await, so a render during loading does not start the same load again.
            _loadedIdPTenantId = IdPTenantId;
            if (!await RefreshTenantAccount())
            {
                NavigationManager.NavigateTo(NavigationManager.BaseUri, false);
            }

            // The data arrives after rendering, so without this call it would stay hidden until
            // some other render happens.
            StateHasChanged();
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task<bool> RefreshTenantAccount()
    {
        // An empty id skips the fetch but still reports success, so there is no redirect and
        // _tenantAccount keeps its old value.
        if (IdPTenantId != Guid.Empty)
        {
            try
            {
                _tenantAccount = await IdPTenantService.GetTenantAccountById(IdPTenantId);
            }
            catch (HttpRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.Unauthorized || e.StatusCode == HttpStatusCode.Forbidden)
                {
                    _toast?.ShowWarning("U heeft niet de juiste rechten om het beheer scherm te bezoeken.", "Onjuiste rechten.");
                }
                // Any HttpRequestException leads to a redirect, with or without a toast. Other
                // exception types propagate.
                return false;
            }
        }

        return true;
    }
}
