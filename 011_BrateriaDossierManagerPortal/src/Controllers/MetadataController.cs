/*
 * Publishes the portal's SAML2 service-provider metadata so an identity provider can register it.
 * It lists the assertion consumer and single-logout addresses, asks for signed assertions, and
 * adds the signing certificate when one is configured.
 */
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Enums;

namespace Brateria.DossierManager.Portal.Controllers
{
    [AllowAnonymous]
    [Route("Metadata")]
    public class MetadataController : Controller
    {
        private readonly Saml2Configuration _config;
        private readonly AuthenticationSettings _authenticationSettings;

        public MetadataController(IOptions<Saml2Configuration> configAccessor, AuthenticationSettings authenticationSettings)
        {
            _authenticationSettings = authenticationSettings;
            _config = configAccessor.Value;
        }

        /// <summary>
        /// Answers 400 unless SAML2 is the configured protocol, matching AuthController.
        /// </summary>
        public IActionResult Index()
        {
            // Only process if SAML2 is the configured authentication protocol
            if (_authenticationSettings.Protocol != AuthenticationProtocol.SAML2)
            {
                return BadRequest();
            }

            // The base address comes from the scheme and host of the current request, so the
            // published addresses follow whichever host the metadata was fetched from. The
            // trailing slash makes each relative path resolve directly under that host.
            var baseUrl = new Uri($"{Request.Scheme}://{Request.Host.ToUriComponent()}/");

            // The assertion consumer address must match the route of
            // AuthController.AssertionConsumerService, where the provider posts its responses.
            var entityDescriptor = new EntityDescriptor(_config, true)
            {
                ValidUntil = 365,
                SPSsoDescriptor = new SPSsoDescriptor
                {
                    WantAssertionsSigned = true,
                    SingleLogoutServices = new[]
                    {
                        new SingleLogoutService
                        {
                            // Location and ResponseLocation must stay in step with AuthController's
                            // Logout and LoggedOut routes.
                            Binding = ProtocolBindings.HttpPost,
                            Location = new Uri(baseUrl, "Auth/Logout"),
                            ResponseLocation = new Uri(baseUrl, "Auth/LoggedOut")
                        }
                    },
                    NameIDFormats = new[] { NameIdentifierFormats.X509SubjectName },
                    AssertionConsumerServices = new[]
                    {
                        new AssertionConsumerService
                        {
                            Binding = ProtocolBindings.HttpPost,
                            Location = new Uri(baseUrl, "Auth/AssertionConsumerService"),
                        },
                    }
                }
            };

            // The certificate is listed only when one is configured; otherwise the metadata
            // carries no signing key.
            if (_config.SigningCertificate != null)
            {
                entityDescriptor.SPSsoDescriptor.SigningCertificates = new[] { _config.SigningCertificate };
            }

            return new Saml2Metadata(entityDescriptor).CreateMetadata().ToActionResult();
        }

        /// <summary>
        /// Yields two attribute requests in basic name format, marking the first as required and
        /// the second as optional.
        /// </summary>
        private static IEnumerable<RequestedAttribute> CreateRequestedAttributes()
        {
            yield return new RequestedAttribute("urn:oid:2.5.4.4", true, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic");
            yield return new RequestedAttribute("urn:oid:2.5.4.3", false, "urn:oasis:names:tc:SAML:2.0:attrname-format:basic");
        }
    }
    
}
