namespace Brateria.DossierManager.Portal.Core.Enums;

/// <summary>
/// Explicit values start at 1, so zero is not a member.
/// </summary>
public enum AuthenticationProtocol
{
    Oidc = 1,
    Saml = 2,

    // The names the portal's start and controllers use for the same protocols.
    OpenIdConnect = Oidc,
    Saml2 = Saml,
    SAML2 = Saml
}
