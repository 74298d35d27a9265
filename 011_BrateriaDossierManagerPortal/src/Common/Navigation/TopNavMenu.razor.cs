/*
 * Works out the admin link for the top navigation once, when the component initializes, from the
 * signed-in user, and sends clicks to their route as a full page load.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Common.Navigation
{
    public partial class TopNavMenu
    {
        [Inject]
        private IUserService _userService { get; set; }

        [Inject]
        private ITenantService _tenantService { get; set; }

        private string navLink = "";

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private async Task GetAdminLink()
        {
            // If no signed-in user view model comes back, navLink stays an empty string.
            if (await _userService.GetSignedInUser() is not UserLoginAccountViewModel user)
            {
                return;
            }

            // Users without the global-admin flag get a route built from their IdP tenant id, and
            // flagged users get the fixed "admin" route.
            if (!user.IsGlobalAdmin)
                navLink = PageRouteConstants.GlobalAdminIdPTenantRouteWithId(user.IdPTenantId);
            else navLink = "admin";
        }

        private void OnClick(string route)
        {
            // Passing true forces a full page reload instead of client-side routing.
            NavigationManager.NavigateTo(route, true);
        }

        protected override async Task OnInitializedAsync()
        {
            await GetAdminLink();
            await base.OnInitializedAsync();
        }
    }
}
