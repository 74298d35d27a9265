namespace Brateria.DossierManager.Portal.Authentication;

/// <summary>
/// Validates that post-login redirects point at a path on this app and never to an external host.
/// </summary>
public static class ReturnUrlSanitizer
{
    public const string Fallback = "/";

    public static bool IsLocalReturnUrl(string? returnUrl)
    {
        if (string.IsNullOrWhiteSpace(returnUrl))
        {
            return false;
        }

        if (returnUrl[0] != '/')
        {
            return false;
        }

        // A second '/' or '\' would make a protocol-relative URL that browsers send to another
        // host; a lone "/" passes.
        return returnUrl.Length <= 1 || (returnUrl[1] != '/' && returnUrl[1] != '\\');
    }

    /// <summary>
    /// Anything rejected, including null or blank, becomes the site root.
    /// </summary>
    public static string ToLocalReturnUrl(string? returnUrl)
        => IsLocalReturnUrl(returnUrl) ? returnUrl! : Fallback;
}
