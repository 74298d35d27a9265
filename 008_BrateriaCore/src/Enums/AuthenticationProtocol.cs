/*
 * Names two authentication protocols, Oidc and Saml, with explicit values 1 and 2.
 */
namespace Brateria.Core.Enums;

public enum AuthenticationProtocol
{
    Oidc = 1,
    Saml = 2,
}
