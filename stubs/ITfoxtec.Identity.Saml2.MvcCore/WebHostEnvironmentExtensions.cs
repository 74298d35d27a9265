// Stand-in for ITfoxtec.Identity.Saml2.MvcCore's MapToPhysicalFilePath: replacement of the
// members this project calls; not the vendor's code.
using Microsoft.AspNetCore.Hosting;

namespace ITfoxtec.Identity.Saml2.MvcCore;

public static class WebHostEnvironmentExtensions
{
    /// <summary>A path relative to the content root becomes its full path; a rooted path stays as it is.</summary>
    public static string MapToPhysicalFilePath(this IWebHostEnvironment environment, string contentPath)
        => Path.IsPathRooted(contentPath) ? contentPath : Path.Combine(environment.ContentRootPath, contentPath);
}
