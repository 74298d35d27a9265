/*
 * Wraps a failed downstream HTTP answer as an HttpRequestException that keeps the parsed problem
 * details and the raw body.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.DossierManager.Portal.Core.Exceptions;

public sealed class DownstreamApiException : HttpRequestException
{
    /// <summary>
    /// The message falls back from Detail to Title to the status code, for example "The downstream
    /// API answered 404 (NotFound)."
    /// </summary>
    public DownstreamApiException(HttpStatusCode statusCode, ProblemDetails? problemDetails, string? rawBody)
        : base(problemDetails?.Detail ?? problemDetails?.Title ?? $"The downstream API answered {(int)statusCode} ({statusCode}).", null, statusCode)
    {
        ProblemDetails = problemDetails;
        RawBody = rawBody;
    }

    public ProblemDetails? ProblemDetails { get; }
    public string? RawBody { get; }
}
