namespace Brateria.DossierManager.Portal.Core.Exceptions;

/// <summary>
/// Raised when the signed-in user does not carry the mapped claims needed to identify the caller,
/// which usually indicates that the identity-provider claims mapping does not match the issued claims.
/// </summary>
public sealed class UserIdentityClaimsMissingException : Exception
{
    /// <summary>
    /// The default message names a claims-mapping mismatch as the cause; pass a message when the
    /// cause differs.
    /// </summary>
    public UserIdentityClaimsMissingException()
        : base("The signed-in user carries no mapped user identity. The identity-provider claims mapping does not match the claims issued for this user.")
    {
    }

    public UserIdentityClaimsMissingException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the original failure as InnerException when wrapping.
    /// </summary>
    public UserIdentityClaimsMissingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
