// Stand-in SAML2 identity provider: metadata, single sign-on and single logout endpoints.
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Saml2IdP.Controllers;

/// <summary>
/// GET saml/metadata: this identity provider's metadata (entity id, signing certificate, the
/// login and logout endpoints). saml/login: takes an AuthnRequest (redirect or post binding) and
/// posts back a signed response with an assertion for the configured user. saml/logout: takes a
/// LogoutRequest and posts back a successful LogoutResponse. A relying party whose metadata lists
/// signing certificates must sign its requests.
/// </summary>
[Route("saml")]
public class SamlController(
    IOptions<Saml2IdPSettings> options,
    X509Certificate2 signingCertificate,
    RelyingParties relyingParties,
    ILogger<SamlController> logger) : Controller
{
    private Saml2IdPSettings Settings => options.Value;

    private Saml2Configuration Configuration(RelyingParty? party = null)
    {
        var configuration = new Saml2Configuration
        {
            Issuer = Settings.Issuer,
            SigningCertificate = signingCertificate,
            AuthnResponseSignType = Saml2AuthnResponseSignTypes.SignAssertionAndResponse,
            // The relying parties' certificates are self-signed; they are trusted because their
            // metadata names them.
            CertificateValidationMode = X509CertificateValidationMode.None,
            RevocationMode = X509RevocationMode.NoCheck
        };
        if (party != null)
        {
            configuration.AllowedIssuer = party.Issuer;
            configuration.SignatureValidationCertificates.AddRange(relyingParties.SigningCertificates(party));
            // The core library checks a redirect-bound request's signature only with this flag set.
            configuration.SignAuthnRequest = configuration.SignatureValidationCertificates.Count > 0;
        }
        return configuration;
    }

    private Saml2Binding RequestBinding()
        => HttpMethods.IsPost(Request.Method) ? new Saml2PostBinding() : new Saml2RedirectBinding();

    [HttpGet("metadata")]
    public IActionResult Metadata()
    {
        var baseUrl = new Uri($"{Request.Scheme}://{Request.Host.ToUriComponent()}/");
        var entityDescriptor = new EntityDescriptor(Configuration(), signMetadata: false)
        {
            ValidUntil = 365,
            IdPSsoDescriptor = new IdPSsoDescriptor
            {
                SigningCertificates = [signingCertificate],
                SingleSignOnServices =
                [
                    new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri(baseUrl, "saml/login") },
                    new SingleSignOnService { Binding = ProtocolBindings.HttpPost, Location = new Uri(baseUrl, "saml/login") }
                ],
                SingleLogoutServices =
                [
                    new SingleLogoutService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri(baseUrl, "saml/logout") },
                    new SingleLogoutService { Binding = ProtocolBindings.HttpPost, Location = new Uri(baseUrl, "saml/logout") }
                ],
                NameIDFormats = [new Uri(Settings.User.NameIdFormat)]
            }
        };
        return new Saml2Metadata(entityDescriptor).CreateMetadata().ToActionResult();
    }

    [HttpGet("login"), HttpPost("login")]
    public IActionResult Login()
    {
        var binding = RequestBinding();
        var httpRequest = Request.ToGenericHttpRequest();

        // Read once without checks to learn who asks, then again against that party's settings.
        var firstRead = new Saml2AuthnRequest(Configuration());
        binding.ReadSamlRequest(httpRequest, firstRead);
        var party = relyingParties.Find(firstRead.Issuer);
        var configuration = Configuration(party);
        var authnRequest = new Saml2AuthnRequest(configuration)
        {
            SignatureValidationCertificates = configuration.SignatureValidationCertificates
        };
        if (configuration.SignatureValidationCertificates.Count > 0)
            binding.Unbind(httpRequest, authnRequest);
        else
            binding.ReadSamlRequest(httpRequest, authnRequest);

        var user = Settings.User;
        // No one is asked to sign in: the assertion is issued at once for the user in the
        // settings, whoever sent the request.
        var response = new Saml2AuthnResponse(configuration)
        {
            InResponseTo = authnRequest.Id,
            Status = Saml2StatusCodes.Success,
            Destination = relyingParties.AssertionConsumerService(party),
            NameId = new Saml2NameIdentifier(user.NameId, new Uri(user.NameIdFormat)),
            SessionIndex = Guid.NewGuid().ToString("N"),
            ClaimsIdentity = new ClaimsIdentity(user.Claims.Select(c => new Claim(c.Type, c.Value)), "saml2idp")
        };
        response.CreateSecurityToken(party.Issuer, subjectConfirmationLifetime: 5,
            issuedTokenLifetime: Settings.AssertionLifetimeMinutes);

        logger.LogInformation("Signed in {NameId} for {RelyingParty} (request signature checked: {Checked})", user.NameId,
            party.Issuer, configuration.SignatureValidationCertificates.Count > 0);
        return new Saml2PostBinding { RelayState = binding.RelayState }.Bind(response).ToActionResult();
    }

    [HttpGet("logout"), HttpPost("logout")]
    public IActionResult Logout()
    {
        var binding = RequestBinding();
        var httpRequest = Request.ToGenericHttpRequest();

        var firstRead = new Saml2LogoutRequest(Configuration());
        binding.ReadSamlRequest(httpRequest, firstRead);
        var party = relyingParties.Find(firstRead.Issuer);
        var configuration = Configuration(party);
        var logoutRequest = new Saml2LogoutRequest(configuration)
        {
            SignatureValidationCertificates = configuration.SignatureValidationCertificates
        };
        if (configuration.SignatureValidationCertificates.Count > 0)
            binding.Unbind(httpRequest, logoutRequest);
        else
            binding.ReadSamlRequest(httpRequest, logoutRequest);

        // No sessions are kept, so nothing is ended here. Any request that reads (and, where
        // certificates are known, verifies) is answered with Success, echoing its SessionIndex.
        var response = new Saml2LogoutResponse(configuration)
        {
            InResponseTo = logoutRequest.Id,
            Status = Saml2StatusCodes.Success,
            Destination = relyingParties.SingleLogoutResponse(party),
            SessionIndex = logoutRequest.SessionIndex
        };

        logger.LogInformation("Logged out {NameId} for {RelyingParty}", logoutRequest.NameId?.Value, party.Issuer);
        return new Saml2PostBinding { RelayState = binding.RelayState }.Bind(response).ToActionResult();
    }
}
