using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Brateria.DossierManager.Portal.App;

/// <summary>
/// Error output is never cached, so one request's ID is not shown for another.
/// </summary>
[ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
[IgnoreAntiforgeryToken]
public class ErrorModel(ILogger<ErrorModel> logger) : PageModel
{
    private readonly ILogger<ErrorModel> _logger = logger;

    /// <summary>
    /// Correlation ID of the current request/activity for tracing purposes.
    /// </summary>
    public string? RequestId { get; set; }

    /// <summary>
    /// Indicates whether the request ID should be displayed on the error page.
    /// </summary>
    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);

    /// <summary>
    /// Handles HTTP GET requests for the error page.
    /// Captures the request identifier to display to the user.
    /// </summary>
    public void OnGet()
    {
        // Prefers the ambient Activity ID so the shown value matches distributed traces; falls
        // back to the per-request trace identifier when no Activity is running.
        RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier;
    }
}
