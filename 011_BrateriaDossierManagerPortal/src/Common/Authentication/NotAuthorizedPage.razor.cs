/*
 * Shows the page at the "unauthorized" route, choosing its text from who is signed in.
 * OnInitializedAsync reads the authentication state and a configured message. For an authenticated
 * user it also looks up that user in the user service's list. BuildRenderTree checks the loading
 * flag that OnInitializedAsync sets and clears. With no matched user it shows the configured
 * message; otherwise it shows a fixed notice about missing rights.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Common.Authentication;

[Microsoft.AspNetCore.Components.RouteAttribute("unauthorized")]
public class NotAuthorizedPage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Blazor can render once while OnInitializedAsync is still awaiting, so nothing is drawn
        // until loading is cleared.
        if (!_isLoading)
        {
            // This is null when the user is anonymous, when GetSignedInUser returns null, or when
            // no listed user matches.
            if (CurrentActiveUser == null)
            {
                __builder.OpenElement(0, "p");
                __builder.AddContent(1, CustomNotAuthorizedMessage);
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(2, "<h5>Onjuiste rechten.</h5>\r\n        ");

                __builder.AddMarkupContent(3, "<p>U heeft niet de juiste rechten om deze pagina te bezoeken.</p>");
            }
        }
    }

    [global::Microsoft.AspNetCore.Components.InjectAttribute] private IUserService UserService { get; set; } = null!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; } = null!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private AuthenticationSettings AuthenticationSettings { get; set; } = null!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private SessionStorageService SessionStorageService { get; set; } = null!;
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; } = null!;

    private UserViewModel? CurrentActiveUser { get; set; }
    private string CustomNotAuthorizedMessage { get; set; } = string.Empty;
    private bool _isLoading { get; set; } = false;

    protected override async System.Threading.Tasks.Task OnInitializedAsync()
    {
        _isLoading = true;

        var authState = await AuthStateProvider.GetAuthenticationStateAsync();

        // If the "CustomNotAuthorized" key is missing, the English default text is used.
        CustomNotAuthorizedMessage = Configuration["CustomNotAuthorized"] ?? "Default not authorized message.";

        // A null Identity counts as not authenticated, so the service calls are skipped.
        if (authState.User.Identity?.IsAuthenticated == true)
        {
            var signedInUser = await UserService.GetSignedInUser();

            if (signedInUser != null)
            {
                var users = await UserService.GetUsersBySignedInUser();
                // Matches the list entry's login account id to the signed-in user's external id;
                // the first match wins, and null means no match.
                CurrentActiveUser = users.FirstOrDefault(u => u.UserLoginAccountId == signedInUser.ExternalUserId);
            }
        }

        _isLoading = false;
    }
}
