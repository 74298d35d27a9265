/*
 * Handles SAML2 sign-in and sign-out for the portal, provided the configured protocol is SAML2.
 * Login sends an authentication request to the identity provider and stores a checked return URL
 * in the relay state. AssertionConsumerService receives the provider's POST, checks its status,
 * builds the local session through Transform, and redirects to that return URL after checking it
 * again. Logout ends the local session and may send a logout request to the provider, whose answer
 * arrives at LoggedOut. Every path that fails or lacks a usable target ends at the site root.
 */
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Brateria.DossierManager.Portal.Authentication;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Enums;
using System.Security.Authentication;
using System.Security.Claims;
using Microsoft.AspNetCore.RateLimiting;
using Brateria.DossierManager.Portal.Core.Security.Services;


namespace Brateria.DossierManager.Portal.Controllers
{
    /// <summary>
    /// Anonymous access is required because these actions run before any user is signed in; the
    /// provider's POSTs arrive without a session.
    /// </summary>
    [AllowAnonymous]
    [Route("Auth")]
    public class AuthController : Controller
    {
        /// <summary>
        /// Relay-state key shared by Login, which writes it, and AssertionConsumerService, which
        /// reads it back; both must use the same value.
        /// </summary>
        private const string RelayStateReturnUrl = "ReturnUrl";
        private readonly Saml2Configuration _config;
        private readonly AuthenticationSettings _authenticationSettings;
        private readonly ISecurityAuditService _securityAuditService;
        private readonly ILogger<AuthController> _logger;

        public AuthController(IOptions<Saml2Configuration> configAccessor, AuthenticationSettings authenticationSettings, ISecurityAuditService securityAuditService, ILogger<AuthController> logger)
        {
            _authenticationSettings = authenticationSettings;
            _config = configAccessor.Value;
            _securityAuditService = securityAuditService;
            _logger = logger;
        }

        [Route("Login")]
        [EnableRateLimiting("AuthPolicy")]
        public IActionResult Login(string? returnUrl = null)
        {
            // Only process if SAML2 is the configured authentication protocol
            if (_authenticationSettings.Protocol != AuthenticationProtocol.SAML2)
            {
                _securityAuditService.LogSuspiciousActivity("Invalid authentication protocol requested");
                return BadRequest();
            }

            // The URL is checked before it goes into the relay state, so an empty or non-local
            // value is replaced by the site root before it leaves the portal.
            var sanitizedReturnUrl = SanitizeReturnUrl(returnUrl);
            var binding = new Saml2RedirectBinding();
            // The relay state travels to the identity provider with the request and comes back
            // with its response, which is how the return URL outlives the round trip.
            binding.SetRelayStateQuery(new Dictionary<string, string>
            {
                { RelayStateReturnUrl, sanitizedReturnUrl }
            });

            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("SAML login initiated for return URL: {ReturnUrl}", returnUrl);
            }
            return binding.Bind(new Saml2AuthnRequest(_config)).ToActionResult();
        }

        [Route("AssertionConsumerService")]
        [EnableRateLimiting("AuthPolicy")]
        public async Task<IActionResult> AssertionConsumerService()
        {
            // Every action repeats the protocol check, so these routes answer 400 when another
            // protocol is configured.
            if (_authenticationSettings.Protocol != AuthenticationProtocol.SAML2)
            {
                _securityAuditService.LogSuspiciousActivity("Invalid authentication protocol for assertion consumer service");
                return BadRequest();
            }

            try
            {
                var binding = new Saml2PostBinding();
                var saml2AuthnResponse = new Saml2AuthnResponse(_config);

                binding.ReadSamlResponse(Request.ToGenericHttpRequest(), saml2AuthnResponse);
                // The status is checked before Unbind, so a response that is not Success never
                // reaches session creation.
                if (saml2AuthnResponse.Status != Saml2StatusCodes.Success)
                {
                    _securityAuditService.LogAuthenticationFailure($"SAML Response status: {saml2AuthnResponse.Status}");
                    // The exception is caught below, which records a second failure entry, logs it
                    // and rethrows it.
                    throw new AuthenticationException($"SAML Response status: {saml2AuthnResponse.Status}");
                }

                binding.Unbind(Request.ToGenericHttpRequest(), saml2AuthnResponse);
                // The local session is built from the response's claims after they pass through
                // Transform.
                await saml2AuthnResponse.CreateSession(HttpContext, claimsTransform: Transform);

                // Log successful authentication
                var username = HttpContext.User.Identity?.Name ?? "unknown-user";
                _securityAuditService.LogAuthenticationSuccess(username);

                // The relay state comes back from the provider, so its return URL is checked
                // again; a missing key gives null, which SanitizeReturnUrl turns into the site
                // root.
                var relayStateQuery = binding.GetRelayStateQuery();
                var returnUrl = SanitizeReturnUrl(relayStateQuery.TryGetValue(RelayStateReturnUrl, out var relayStateReturnUrl)
                    ? relayStateReturnUrl
                    : null);
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    _logger.LogDebug("SAML authentication successful, redirecting to: {ReturnUrl}", returnUrl);
                }
                return Redirect(returnUrl);
            }
            catch (Exception ex)
            {
                _securityAuditService.LogAuthenticationFailure("SAML assertion processing failed: " + ex.Message);
                _logger.LogError(ex, "SAML authentication failed");
                // Rethrowing sends the failure on to the application's error handling instead of a
                // redirect.
                throw;
            }
        }
        
        [Route("Logout")]
        public async Task<IActionResult> Logout()
        {
            if (_authenticationSettings.Protocol != AuthenticationProtocol.SAML2)
            {
                _securityAuditService.LogSuspiciousActivity("Invalid authentication protocol for logout");
                return BadRequest();
            }

            // A null identity gives null, and null is not equal to false, so only an identity that
            // reports itself unauthenticated takes this early redirect.
            if (User.Identity?.IsAuthenticated == false)
            {
                return Redirect(Url.Content("~/")!);
            }

            try
            {
                var userId = User.Identity?.Name ?? "unknown-user";
                var binding = new Saml2PostBinding();
                // DeleteSession ends the local session. The logout request then goes to the
                // identity provider when its metadata names a logout address; without one, or on
                // any exception (logged), the user lands on the site root.
                var saml2LogoutRequest = await new Saml2LogoutRequest(_config, User)
                    .DeleteSession(HttpContext);

                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("User logout initiated for user: {UserId}", userId);
                }
            
                return _config.SingleLogoutDestination == null
                    ? Redirect("~/")
                    : binding.Bind(saml2LogoutRequest).ToActionResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during logout process");
                return Redirect("~/");
            }
        }
        
        [Route("LoggedOut")]
        public IActionResult LoggedOut()
        {
            if (_authenticationSettings.Protocol != AuthenticationProtocol.SAML2)
            {
                _securityAuditService.LogSuspiciousActivity("Invalid authentication protocol for logged out");
                return BadRequest();
            }

            try
            {
                var binding = new Saml2PostBinding();
            
                // Any failure while reading the logout response is logged and still ends at the
                // site root, so the user lands there either way.
                binding.Unbind(Request.ToGenericHttpRequest(), new Saml2LogoutResponse(_config));
                _logger.LogInformation("User successfully logged out");

                return Redirect(Url.Content("~/")!);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing logout response");
                return Redirect(Url.Content("~/")!);
            }
        }

        /// <summary>
        /// Empty or whitespace input gives the site root without an audit entry. Input accepted by
        /// ReturnUrlSanitizer is returned unchanged. Anything else gives the site root and a
        /// suspicious-activity entry. For example, "   " gives the site root quietly.
        /// </summary>
        private string SanitizeReturnUrl(string? returnUrl)
        {
            if (string.IsNullOrWhiteSpace(returnUrl))
            {
                return Url.Content("~/")!;
            }

            if (ReturnUrlSanitizer.IsLocalReturnUrl(returnUrl))
            {
                return returnUrl;
            }

            _securityAuditService.LogSuspiciousActivity("Non-local return URL supplied to the SAML sign-in flow");
            return Url.Content("~/")!;
        }
        
        /// <summary>
        /// An identity that is not authenticated passes through unchanged. Only authenticated
        /// principals are rebuilt.
        /// </summary>
        private static ClaimsPrincipal Transform(ClaimsPrincipal incomingPrincipal)
        {
            if (incomingPrincipal.Identity == null)
                throw new global::Brateria.Common.Crosscutting.Exceptions.RequiredPropertyIsNullException("ClaimsIdentity");
            
            if (!incomingPrincipal.Identity.IsAuthenticated)
                return incomingPrincipal!;

            return CreateClaimsPrincipal(incomingPrincipal);
        }

        /// <summary>
        /// The principal is rebuilt with NameIdentifier as the name claim type, so Identity.Name,
        /// which is used for audit and logout logging, reads that claim. Role is the role claim
        /// type used for authorization. The cast assumes the incoming identity is a ClaimsIdentity,
        /// and its BootstrapContext is copied so the received token stays with the new identity.
        /// </summary>
        private static ClaimsPrincipal CreateClaimsPrincipal(ClaimsPrincipal incomingPrincipal)
        {
            var claimList = new List<Claim>();
            claimList.AddRange(incomingPrincipal.Claims);
            
            if (incomingPrincipal.Identity == null)
                throw new global::Brateria.Common.Crosscutting.Exceptions.RequiredPropertyIsNullException("ClaimsIdentity");

            var identity = new ClaimsIdentity(
                claimList,
                incomingPrincipal.Identity.AuthenticationType,
                nameType: ClaimTypes.NameIdentifier,
                roleType: ClaimTypes.Role
            )
            {
                BootstrapContext = ((ClaimsIdentity)incomingPrincipal.Identity).BootstrapContext
            };

            return new ClaimsPrincipal(identity);
        }
    }
}
