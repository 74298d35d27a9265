namespace Brateria.DossierManager.Portal.Core.Exceptions;

/// <summary>
/// Thrown when an operation needs the active HTTP context and none is available.
/// </summary>
public sealed class HttpContextNotAvailableException : Exception
{
    /// <summary>
    /// The default message speaks to the end user and asks them to refresh the page.
    /// </summary>
    public HttpContextNotAvailableException()
        : base("The HTTP context is not available. This operation requires an active user session. Please refresh the page and try again.")
    {
    }

    public HttpContextNotAvailableException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the original failure as InnerException when another error is wrapped.
    /// </summary>
    public HttpContextNotAvailableException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
