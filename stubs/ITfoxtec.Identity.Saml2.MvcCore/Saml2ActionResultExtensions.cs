// Stand-in for ITfoxtec.Identity.Saml2.MvcCore's ToActionResult: replacement of the members this
// project calls; not the vendor's code.
using Microsoft.AspNetCore.Mvc;

namespace ITfoxtec.Identity.Saml2.MvcCore;

public static class Saml2ActionResultExtensions
{
    /// <summary>Redirect binding: a 302 to the bound RedirectLocation (SAMLRequest/SAMLResponse in the query).</summary>
    public static IActionResult ToActionResult(this Saml2RedirectBinding binding)
        => new RedirectResult(binding.RedirectLocation.OriginalString);

    /// <summary>Post binding: the HTML page with the self-submitting form the binding built.</summary>
    public static IActionResult ToActionResult(this Saml2PostBinding binding)
        => new ContentResult { Content = binding.PostContent, ContentType = "text/html; charset=utf-8" };

    /// <summary>Metadata: the metadata XML document.</summary>
    public static IActionResult ToActionResult(this Saml2Metadata metadata)
        => new ContentResult { Content = metadata.ToXml(), ContentType = "application/samlmetadata+xml; charset=utf-8" };
}
