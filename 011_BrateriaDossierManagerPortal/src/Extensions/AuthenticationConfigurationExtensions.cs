/*
 * Reads the "Authentication" configuration section into AuthenticationSettings and wires up the
 * portal's sign-in based on its Protocol value. The OpenID Connect path registers the settings,
 * MVC with the identity UI, and hands token acquisition to a TokenProvider-specific builder
 * extension. The SAML2 path accepts only the Internal provider. It binds Saml2Configuration from
 * configuration and then fills in the signing certificate and IdP metadata through a deferred
 * options delegate. It also registers the SAML2 handler, two named HttpClients for the downstream
 * API and a scoped downstream handler.
 */
using Microsoft.Identity.Web.UI;
using Microsoft.Extensions.DependencyInjection;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Authentication;
using Microsoft.Extensions.Configuration;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Core.Enums;
using Microsoft.AspNetCore.Builder;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.MvcCore.Configuration;

namespace Brateria.DossierManager.Portal.Extensions;

public static class AuthenticationConfigurationExtensions
{
    /// <summary>
    /// Get returns null when the section is absent, so reading Protocol then throws a
    /// NullReferenceException.
    /// </summary>
    public static void ConfigureAuthentication(WebApplicationBuilder builder)
    {
        var authenticationSettings = builder.Configuration.GetSection("Authentication").Get<AuthenticationSettings>();

        // A Protocol value other than these two cases registers nothing and raises no error.
        switch (authenticationSettings!.Protocol)
        {
            case AuthenticationProtocol.OpenIdConnect:
                ConfigureOpenIdAuthentication(builder, authenticationSettings);
                break;
            case AuthenticationProtocol.Saml2:
                ConfigureSamlAuthentication(builder, authenticationSettings);
                break;
        }
    }

    /// <summary>
    /// <para>Configures <strong>OpenID Connect (OIDC)</strong> authentication for the Dossier Manager portal.</para>
    /// <para>If you provide your own implementation with the same setup, you can use this as inspiration.</para>
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="settings"></param>
    private static void ConfigureOpenIdAuthentication(WebApplicationBuilder builder, AuthenticationSettings settings)
    {
        // Register settings as a singleton so custom code can inject
        builder.Services.AddSingleton(settings);
        // AddMicrosoftIdentityUI adds the sign-in and sign-out controller and views used with
        // Microsoft.Identity.Web.
        builder.Services.AddControllersWithViews().AddMicrosoftIdentityUI();

        // A TokenProvider value other than these two cases leaves only the settings, controllers
        // and UI registered.
        switch (settings.TokenProvider)
        {
            case TokenProvider.EntraId:
                builder.ConfigureEntraIdTokenAcquisitionForOpenId(settings);
                break;
            case TokenProvider.Internal:
                builder.ConfigureInternalTokenAcquisitionForOpenId(settings);
                break;
        }
    }

    /// <summary>
    /// <para>Configures <strong>SAML2</strong> authentication integration for the Dossier Manager portal.</para>
    /// <para>This function only configures the SAML part of authentication, you are expected to configure the token acquisition software after.</para>
    /// <para>If you provide your own implementation with the same setup, you can use this as inspiration.</para>
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="settings"></param>
    /// <exception cref="NotSupportedException"></exception>
    /// <exception cref="RequiredPropertyIsNullException"></exception>
    /// <exception cref="Exception"></exception>
    private static void ConfigureSamlAuthentication(WebApplicationBuilder builder, AuthenticationSettings settings)
    {
        builder.Services.AddSingleton(settings);

        switch (settings.TokenProvider)
        {
            case TokenProvider.EntraId:
                // SAML2 can only run with the Internal provider, so this case throws at startup.
                throw new NotSupportedException("You cant configure EntraId for Saml.");
            case TokenProvider.Internal:
                if (settings.Configuration == null)
                {
                    throw new NotSupportedException("Configuration cannot be empty");
                }
                // Binds every key of the Configuration section onto Saml2Configuration properties.
                // The delegate below runs after this binding because options configure actions run
                // in registration order.
                builder.Services.Configure<ITfoxtec.Identity.Saml2.Saml2Configuration>(settings.Configuration);
                var metadataLocation = settings.Configuration["IdPMetadata"];
                builder.Services
                    .AddOptions<ITfoxtec.Identity.Saml2.Saml2Configuration>()
                    .Configure<Brateria.DossierManager.Security.SecretConfigurationManager>((saml2Configuration, secretManager) =>
                    {
                        // The signing certificate is loaded only when a file path is configured.
                        // The path is mapped against the host environment, and the password is
                        // taken from the secret manager.
                        if (!string.IsNullOrWhiteSpace(settings.Configuration["SigningCertificateFile"]))
                        {
                            saml2Configuration.SigningCertificate = ITfoxtec.Identity.Saml2.Util.CertificateUtil.Load(
                                builder.Environment.MapToPhysicalFilePath(
            		            	settings.Configuration["SigningCertificateFile"]!),
                                secretManager.GetSecret("Authentication:Configuration:SigningCertificatePassword"));
                        }
                        // Adds this service provider's own Issuer so that assertions addressed to
                        // its entity ID pass audience checks.
                        saml2Configuration.AllowedAudienceUris.Add(saml2Configuration.Issuer);

                        var entityDescriptor = new ITfoxtec.Identity.Saml2.Schemas.Metadata.EntityDescriptor();
                        var metadataLocation = settings.Configuration["IdPMetadata"];
                        if (metadataLocation.Contains("http", StringComparison.CurrentCultureIgnoreCase))
                        {
                            entityDescriptor.ReadIdPSsoDescriptorFromUrl(new Uri(settings.Configuration["IdPMetadata"]!));
                        } else
                        {
                            entityDescriptor.ReadIdPSsoDescriptorFromFile(settings.Configuration["IdPMetadata"]!);
                        }
                        
                        if (entityDescriptor.IdPSsoDescriptor != null)
                        {
                            saml2Configuration.AllowedIssuer = entityDescriptor.EntityId;
                            // First throws if the metadata lists no single sign-on service. Logout
                            // is optional and becomes null when no logout service is listed.
                            saml2Configuration.SingleSignOnDestination = entityDescriptor.IdPSsoDescriptor.SingleSignOnServices.First().Location;
                            saml2Configuration.SingleLogoutDestination = entityDescriptor.IdPSsoDescriptor.SingleLogoutServices?.FirstOrDefault()?.Location;
                            // The IdP's signing certificates are appended so that signatures on
                            // its responses can be validated.
                            saml2Configuration.SignatureValidationCertificates.AddRange(entityDescriptor.IdPSsoDescriptor.SigningCertificates);

                            // Requests are signed only when a signing certificate was configured,
                            // matching the load step above.
                            if (!string.IsNullOrWhiteSpace(settings.Configuration["SigningCertificateFile"]))
                            {
                                saml2Configuration.SignAuthnRequest = true;
                            }
                        }
                        else
                        {
                            // Thrown when the metadata carries no IdP SSO descriptor, which leaves
                            // the options unusable.
                            throw new Exception("IdPSsoDescriptor not loaded from metadata.");
                        }
                    });                
                // Unauthenticated requests are redirected to /Auth/Login.
                builder.Services.AddSaml2(loginPath: "/Auth/Login");

                if (settings.DownstreamApi == null)
                    throw new RequiredPropertyIsNullException("DownstreamApi");

                // BaseUrl is required, and new Uri throws a UriFormatException for values that are
                // not absolute URIs.
                var baseUrl = new Uri(settings.DownstreamApi.GetValue<string>("BaseUrl") ??
                                      throw new RequiredPropertyIsNullException("Authentication:DownstreamApi:BaseUrl"));

                // Both named clients share the same base address and 30-minute timeout. Callers
                // choose one by its name.
                builder.Services.AddHttpClient("DossierManagerApi", client =>
                {
                    client.Timeout = TimeSpan.FromMinutes(30);
                    client.BaseAddress = baseUrl;
                });

                builder.Services.AddHttpClient("DossierManagerExternalApi", client =>
                {
                    client.Timeout = TimeSpan.FromMinutes(30);
                    client.BaseAddress = baseUrl;
                });

                // The handler is created once per request scope.
                builder.Services.AddScoped<IDownstreamApiHandler, InternalIdentityDownstreamApiHandler>();
                break;
        }
    }
}
