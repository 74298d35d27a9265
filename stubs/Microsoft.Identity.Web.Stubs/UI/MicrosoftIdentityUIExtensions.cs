// Stand-in for Microsoft.Identity.Web.UI's AddMicrosoftIdentityUI: adds the account controller
// that serves sign-in and sign-out; not the vendor's code.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Web.UI.Areas.MicrosoftIdentity.Controllers;

namespace Microsoft.Identity.Web.UI;

public static class MicrosoftIdentityUIExtensions
{
    /// <summary>
    /// Adds <see cref="AccountController"/> (MicrosoftIdentity/Account/SignIn, SignOut, SignedOut,
    /// AccessDenied) to the MVC application.
    /// </summary>
    public static IMvcBuilder AddMicrosoftIdentityUI(this IMvcBuilder builder)
    {
        builder.AddApplicationPart(typeof(AccountController).Assembly);
        return builder;
    }
}
