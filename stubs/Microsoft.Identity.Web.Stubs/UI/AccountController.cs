// Stand-in for Microsoft.Identity.Web.UI's account controller and its SignedOut/AccessDenied
// pages: sign-in and sign-out through the OpenID Connect and cookie schemes; not the vendor's code.
using System.Net;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Microsoft.Identity.Web.UI.Areas.MicrosoftIdentity.Controllers;

[AllowAnonymous]
[Area("MicrosoftIdentity")]
[Route("[area]/[controller]/[action]")]
public class AccountController : Controller
{
    /// <summary>Challenges the scheme (OpenID Connect by default), then returns to redirectUri or the site root.</summary>
    [HttpGet("{scheme?}")]
    public IActionResult SignIn([FromRoute] string? scheme, [FromQuery] string? redirectUri)
    {
        scheme ??= OpenIdConnectDefaults.AuthenticationScheme;
        var redirect = !string.IsNullOrEmpty(redirectUri) && Url.IsLocalUrl(redirectUri) ? redirectUri : Url.Content("~/");
        return Challenge(new AuthenticationProperties { RedirectUri = redirect }, scheme);
    }

    /// <summary>Signs out of the cookie and the given scheme, then shows the signed-out page.</summary>
    [HttpGet("{scheme?}")]
    public IActionResult SignOut([FromRoute] string? scheme)
    {
        scheme ??= OpenIdConnectDefaults.AuthenticationScheme;
        var callbackUrl = Url.Action(nameof(SignedOut), "Account", new { area = "MicrosoftIdentity" }, Request.Scheme);
        return SignOut(new AuthenticationProperties { RedirectUri = callbackUrl },
            CookieAuthenticationDefaults.AuthenticationScheme, scheme);
    }

    [HttpGet]
    public IActionResult SignedOut()
    {
        if (User.Identity?.IsAuthenticated == true)
            return LocalRedirect("~/");
        return Page("Afgemeld", "U bent afgemeld.", Url.Content("~/"), "Opnieuw aanmelden");
    }

    [HttpGet]
    public IActionResult AccessDenied()
        => Page("Geen toegang", "U hebt geen toegang tot deze pagina.", Url.Content("~/"), "Naar de startpagina");

    private ContentResult Page(string title, string message, string link, string linkText) => Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>" +
        $"<body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(message)}</p>" +
        $"<p><a href=\"{WebUtility.HtmlEncode(link)}\">{WebUtility.HtmlEncode(linkText)}</a></p></body></html>",
        "text/html");
}
