/*
 * Wires authentication for the web app from the "Authentication" configuration section. The
 * section is bound once and registered as a singleton, and its TokenProvider value picks one of
 * two setups. EntraId uses Microsoft Identity Web validation, with token acquisition for a
 * downstream API and Microsoft Graph. Internal uses local symmetric-key JWT validation, an extra
 * "ExternalSystem" scheme and a named HttpClient. Both setups map claims from the validated
 * principal and fail the token when its tenant is not allowed. Each setup registers its own
 * IDownstreamApiHandler.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Web;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Enums;
using Brateria.Core.Handlers;
using Brateria.Core.Settings;
using Brateria.DossierManager.Api.Authentication;
using Microsoft.IdentityModel.Tokens;

namespace Brateria.DossierManager.Api.Extensions;

public static class TokenProviderConfigurationExtensions
{
    /// <summary>
    /// Reads the "Authentication" section and sets up token validation for the configured
    /// Authentication:TokenProvider. The settings are registered for the downstream API handlers.
    /// </summary>
    public static void ConfigureAuthentication(this WebApplicationBuilder builder)
    {
        var authenticationSettings = builder.Configuration.GetSection("Authentication").Get<AuthenticationSettings>();
        builder.Services.AddSingleton(authenticationSettings!);

        // A TokenProvider value other than these two matches neither case, and no authentication
        // is set up by this method.
        switch (authenticationSettings!.TokenProvider)
        {
            case TokenProvider.EntraId:
                ConfigureEntraIdTokenHandlingForOpenId(builder, authenticationSettings);
                break;
            case TokenProvider.Internal:
                ConfigureInternalTokenHandlingForOpenId(builder, authenticationSettings);
                break;
        }
    }

    public static void ConfigureEntraIdTokenHandlingForOpenId(WebApplicationBuilder builder,
        AuthenticationSettings settings)
    {
        // The typed Entra ID settings are captured by the validation callback below and used there
        // to check the token's tenant.
        var tokenSettings = settings.TryParseConfiguration<EntraIdConfiguration>();
        
        if (settings.Configuration == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.Configuration));
        }

        if (settings.DownstreamApi == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.DownstreamApi));
        }
        
        // "Bearer" is the scheme name used both here and in the JwtBearerOptions configuration
        // below. Tokens for the "BrateriaApi" downstream API and for Graph are cached in memory.
        builder.Services
            .AddAuthentication("Bearer")
            .AddMicrosoftIdentityWebApi(settings.Configuration, "Bearer", false)
            .EnableTokenAcquisitionToCallDownstreamApi()
            .AddDownstreamApi("BrateriaApi", settings.DownstreamApi)
            .AddMicrosoftGraph(builder.Configuration.GetSection("MicrosoftGraph"))
            .AddInMemoryTokenCaches();
        
        builder.Services.Configure<JwtBearerOptions>("Bearer", options =>
        {
            // Saves the handler that Microsoft Identity Web installed so it still runs first.
            // Assigning a new delegate without chaining to it would drop its validation.
            var existingOnTokenValidatedHandler = options.Events.OnTokenValidated;
            
            options.Events.OnTokenValidated = async context =>
            {
                await existingOnTokenValidatedHandler(context);

                var claims = settings.TryMapClaims(context.Principal);
                if (!tokenSettings.ValidateAllowedTenants(claims))
                {
                    context.Fail("Tenant " + claims.FirstOrDefault(x => x.Type == "IdentityProviderTenantId")!.Value +
                                 " is not registered");
                }
                
                // The mapped claims are appended to the existing identity, so later authorization
                // and controller code can read them from User.
                var claimsIdentity = context.Principal!.Identity as ClaimsIdentity;
                claimsIdentity!.AddClaims(claims);
            };
        });

        builder.Services.AddScoped<IDownstreamApiHandler, MicrosoftIdentityDownstreamApiHandler>();
    }

    public static void ConfigureInternalTokenHandlingForOpenId(WebApplicationBuilder builder,
        AuthenticationSettings settings)
    {
        var tokenSettings = settings.TryParseConfiguration<InternalTokenConfiguration>();
        
        // All three defaults point to "Bearer", so requests authenticate against the JWT handler
        // unless a scheme is named. "ExternalSystem" is not a default and runs only where it is
        // named.
        builder.Services
            .AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = "Bearer";
                options.DefaultChallengeScheme = "Bearer";
                options.DefaultScheme = "Bearer";
            })
            .AddJwtBearer(options =>
            {
                // Tokens must carry the configured issuer and audience and be within their
                // lifetime. They must also be signed with the symmetric key built from the UTF-8
                // bytes of SecretKey, so whatever issues them must use the same key.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = tokenSettings.Issuer,
                    ValidAudience = tokenSettings.Audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokenSettings.SecretKey))
                };
                // Assigning a new events object makes this the only OnTokenValidated handler here.
                // It checks the tenant and completes synchronously.
                options.Events = new JwtBearerEvents
                {
                    OnTokenValidated = context =>
                    {
                        var claims = settings.TryMapClaims(context.Principal);
                        if (!tokenSettings.ValidateAllowedTenants(claims))
                        {
                            context.Fail("Tenant " + claims.FirstOrDefault(x => x.Type == "IdentityProviderTenantId")!.Value +
                                         " is not registered");
                        }
                        return Task.CompletedTask;
                    }
                };
            })
            .AddScheme<AuthenticationSchemeOptions, ExternalSystemAuthenticationHandler>("ExternalSystem", _ => { });

        if (settings.DownstreamApi == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.DownstreamApi));
        }

        // BaseUrl is required. A missing value throws with the full configuration path, and a
        // malformed value throws from the Uri constructor during startup.
        var baseUrl = new Uri(settings.DownstreamApi.GetValue<string>("BaseUrl") ?? throw new RequiredPropertyIsNullException("Authentication:DownstreamApi:BaseUrl"));
        builder.Services.AddHttpClient("BrateriaApi", client =>
        {
            client.BaseAddress = baseUrl;
            // The 30-minute timeout applies to every request sent through the "BrateriaApi" named
            // client.
            client.Timeout = TimeSpan.FromMinutes(30);
        });
        
        // Registers a scoped handler for this path. The Entra ID path registers
        // MicrosoftIdentityDownstreamApiHandler for the same interface instead.
        builder.Services.AddScoped<IDownstreamApiHandler, InternalIdentityDownstreamApiHandler>();
    }
}
