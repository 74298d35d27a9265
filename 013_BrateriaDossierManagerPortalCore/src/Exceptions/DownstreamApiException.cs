using Microsoft.AspNetCore.Mvc;

namespace Brateria.DossierManager.Portal.Core.Exceptions;

/// <summary>
/// Carries problem details or the raw body from a failed backend call.
/// </summary>
public sealed class DownstreamApiException : HttpRequestException
{
    public ProblemDetails? ProblemDetails { get; }
    public string? RawBody { get; }
}
