namespace Brateria.DossierManager.Security;

/// <summary>
/// Token provider the Dossier Manager authenticates with. The numbers match the
/// <c>TokenProvider</c> setting ("1" is Entra ID, "2" is Internal).
/// </summary>
public enum AuthenticationType
{
    Unknown = 0,
    EntraId = 1,
    Internal = 2
}
