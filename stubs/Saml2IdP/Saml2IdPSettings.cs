// Stand-in SAML2 identity provider: its settings (section "Saml2IdP").
namespace Saml2IdP;

public class Saml2IdPSettings
{
    /// <summary>The entity id of this identity provider (the Issuer of its responses and metadata).</summary>
    public string Issuer { get; set; } = "urn:saml2idp:loopback";

    /// <summary>
    /// PFX file with the signing certificate. Empty: a self-signed certificate is made at start and
    /// kept in memory. Set but missing: one is made and saved there, so restarts keep it.
    /// </summary>
    public string? SigningCertificateFile { get; set; }

    public string? SigningCertificatePassword { get; set; }

    /// <summary>How long an issued assertion (and so the portal's session) is valid.</summary>
    public int AssertionLifetimeMinutes { get; set; } = 480;

    public List<RelyingParty> RelyingParties { get; set; } = [];

    /// <summary>The user every sign-in is answered for.</summary>
    public SignInUser User { get; set; } = new();
}

/// <summary>A service provider this identity provider answers, found by the Issuer of its requests.</summary>
public class RelyingParty
{
    public string Issuer { get; set; } = "";

    /// <summary>URL or file of the service provider's metadata (its endpoints and signing certificate).</summary>
    public string? Metadata { get; set; }

    /// <summary>Where the sign-in response is posted; taken from the metadata when empty.</summary>
    public string? AssertionConsumerService { get; set; }

    /// <summary>Where the logout response is posted; taken from the metadata when empty.</summary>
    public string? SingleLogoutResponse { get; set; }
}

public class SignInUser
{
    public string NameId { get; set; } = "";

    public string NameIdFormat { get; set; } = "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent";

    /// <summary>The attributes of the assertion; a type may appear more than once (e.g. groups).</summary>
    public List<UserClaim> Claims { get; set; } = [];
}

public class UserClaim
{
    public string Type { get; set; } = "";
    public string Value { get; set; } = "";
}
