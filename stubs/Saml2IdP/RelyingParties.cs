// Stand-in SAML2 identity provider: the service providers it answers and their endpoints.
using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.Extensions.Options;

namespace Saml2IdP;

/// <summary>
/// Finds the relying party of a request by its Issuer and reads its metadata for the endpoints
/// and signing certificates not set in the settings. The metadata is read on each use, so a
/// relying party that restarts with another certificate is followed.
/// </summary>
public class RelyingParties(IOptions<Saml2IdPSettings> settings)
{
    public RelyingParty Find(string? issuer)
        => settings.Value.RelyingParties.FirstOrDefault(p => string.Equals(p.Issuer, issuer, StringComparison.Ordinal))
           ?? throw new InvalidOperationException($"Unknown relying party '{issuer}': add it under Saml2IdP:RelyingParties.");

    public Uri AssertionConsumerService(RelyingParty party)
    {
        if (!string.IsNullOrWhiteSpace(party.AssertionConsumerService))
            return new Uri(party.AssertionConsumerService);
        var service = Metadata(party)?.SPSsoDescriptor?.AssertionConsumerServices?
                          .FirstOrDefault(s => s.Binding == ProtocolBindings.HttpPost)
                      ?? throw new InvalidOperationException($"No POST assertion consumer service for '{party.Issuer}'.");
        return service.Location;
    }

    public Uri SingleLogoutResponse(RelyingParty party)
    {
        if (!string.IsNullOrWhiteSpace(party.SingleLogoutResponse))
            return new Uri(party.SingleLogoutResponse);
        var service = Metadata(party)?.SPSsoDescriptor?.SingleLogoutServices?.FirstOrDefault()
                      ?? throw new InvalidOperationException($"No single logout service for '{party.Issuer}'.");
        return service.ResponseLocation ?? service.Location;
    }

    public IReadOnlyList<X509Certificate2> SigningCertificates(RelyingParty party)
        => Metadata(party)?.SPSsoDescriptor?.SigningCertificates?.ToList() ?? [];

    private EntityDescriptor? Metadata(RelyingParty party)
    {
        if (string.IsNullOrWhiteSpace(party.Metadata)) return null;
        var descriptor = new EntityDescriptor();
        if (party.Metadata.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            descriptor.ReadSPSsoDescriptorFromUrl(new Uri(party.Metadata));
        else
            descriptor.ReadSPSsoDescriptorFromFile(party.Metadata);
        return descriptor;
    }
}
