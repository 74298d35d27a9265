namespace Brateria.DossierManager.Portal.Core.Exceptions;

/// <summary>
/// Thrown when an operation requires an authenticated user but the user session is no longer available.
/// </summary>
public sealed class UserSessionExpiredException : Exception
{
    /// <summary>
    /// The default message speaks to the end user and asks them to sign in again.
    /// </summary>
    public UserSessionExpiredException()
        : base("The user session is no longer available. This operation requires an authenticated user; sign in again to continue.")
    {
    }

    public UserSessionExpiredException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the original failure as InnerException when wrapping.
    /// </summary>
    public UserSessionExpiredException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
