using Microsoft.Extensions.Configuration;

namespace Brateria.DossierManager.Security;

/// <summary>Dossier Manager internal authentication and configuration settings.</summary>
/// <remarks>This class acts as a helper class to obtain the specific sections and obtain the secret key and client secret. It is also responsible for interpreting the authentication provider type enum.</remarks>
public sealed class DossierManagerAuthenticationConfiguration(SecretConfigurationManager secretManager) : SecureConfigurationBase(secretManager)
{
    /// <summary>Gets or sets the issuer property of the internally issued JWT token.</summary>
    public String? Issuer { get; set; }
    /// <summary>Gets or sets the audience property of the internally issued JWT token.</summary>
    public String? Audience { get; set; }
    /// <summary>Gets or sets the client ID of the Azure AD application</summary>
    public String? AzureAdClientId { get; set; }
    /// <summary>Gets or sets the authentication type enumeration, e.g. Entra ID, Internal or unknown</summary>
    public AuthenticationType AuthenticationType { get; set; }

    /// <summary>Gets the secret key from Authentication / Configuration / SecretKey.</summary>
    public String InternalJwtSecretKey => GetRequiredSecret("Authentication:Configuration:SecretKey");
    /// <summary>Gets the client secret from Authentication / Configuration / ClientSecret for Azure Entra ID authentication.</summary>
    public String AzureAdClientSecret => GetOptionalSecret("Authentication:Configuration:ClientSecret");
    /// <summary>Gets the API key from the ApiKey secret.</summary>
    public String DossierManagerApiKey => GetOptionalSecret("ApiKey");

    /// <summary>Method used by Dossier to retrieve the appropriate configuration section for either Dossier Manager or Dossier Client</summary>
    /// <param name="section">Authentication Nested Configuration Section (e.g. Dossier:Manager:Authentication:Configuration) containing the properties Issuer, Audience, ClientId and TokenProvider</param>
    public void ApplyNestedAuthenticationConfiguration(IConfiguration section)
    {
        ArgumentNullException.ThrowIfNull(section);
        Issuer = section["Issuer"];
        Audience = section["Audience"];
        AzureAdClientId = section["ClientId"];
        // Only exact, case-sensitive text matches: "entraid" or " 1" map to Unknown, and so does a
        // missing setting.
        AuthenticationType = GetAuthenticationTypeEnum(section["TokenProvider"]);
    }

    /// <summary>Method to convert the config setting to an Authentication Type Enum</summary>
    public static AuthenticationType GetAuthenticationTypeEnum(String? value) => value switch
    {
        "1" or "EntraId" => AuthenticationType.EntraId,
        "2" or "Internal" => AuthenticationType.Internal,
        _ => AuthenticationType.Unknown
    };
}
