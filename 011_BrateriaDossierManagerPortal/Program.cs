/*
 * Builds and starts the portal's web host in two stages. CreateBuilder gathers configuration and
 * secrets, Serilog logging, SAML cookie authentication, Blazor Server, session storage, option
 * bindings, the attribute-marked services and a per-address rate limit for the sign-in endpoints.
 * BuildApp turns that builder into the middleware pipeline and the endpoint map. Main runs the two
 * stages in that order, then blocks in Run until the host shuts down.
 */
using System.Threading.RateLimiting;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.MvcCore.Configuration;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.RateLimiting;
using Serilog;
using Brateria.DossierManager.Portal.Authentication;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Loader;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Dossiers.Settings;
using Brateria.DossierManager.Portal.Core.Exports.Services;
using Brateria.DossierManager.Portal.Core.Exports.Settings;
using Brateria.DossierManager.Portal.Core.Security.Services;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Exports.Services;
using Brateria.DossierManager.Portal.Extensions;
using Brateria.DossierManager.Portal.Logging;
using Brateria.DossierManager.Portal.Middleware;
using Brateria.DossierManager.Portal.Monitoring;
using Brateria.DossierManager.Security.Extensions;

namespace Brateria.DossierManager.Portal;

/// <summary>
/// Start of the portal: builds the host (secrets, authentication, Blazor Server, the marked
/// services and what nothing else registers), then the request pipeline.
/// </summary>
public class Program
{
    /// <summary>
    /// Used as the instance name for the secret provider and AddBrateriaSecurity when the
    /// InstanceName setting is absent.
    /// </summary>
    private const string DefaultApplicationPrefix = "Brateria.DossierManager.Portal";

    public static void Main(string[] args)
    {
        var builder = CreateBuilder(args);
        var app = BuildApp(builder);
        app.Run();
    }

    public static WebApplicationBuilder CreateBuilder(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The framework's and the libraries' static files (blazor.server.js, scoped styles) from
        // the build output, in every environment.
        builder.WebHost.UseStaticWebAssets();

        // Secrets as in the API: the provider only when SecretProvider:Mode is set.
        var instanceName = builder.Configuration["InstanceName"] ?? DefaultApplicationPrefix;
        // A blank or whitespace-only Mode counts as unset, so configuration then comes only from
        // the default sources.
        if (!string.IsNullOrWhiteSpace(builder.Configuration["SecretProvider:Mode"]))
        {
            builder.Configuration.AddBrateriaSecretProvider(instanceName, builder.Environment.EnvironmentName);
        }
        // Gets the same instance name as the secret provider, so both resolve against one
        // instance.
        builder.Services.AddBrateriaSecurity(instanceName);

        builder.Services.AddHttpContextAccessor();
        // The enricher is given the IHttpContextAccessor registered just above, so log events can
        // carry request data.
        builder.Host.UseSerilog((context, services, configuration) => configuration
            .ReadFrom.Configuration(context.Configuration)
            .Enrich.With(new LogEnricher(services.GetRequiredService<IHttpContextAccessor>())));

        AuthenticationConfigurationExtensions.ConfigureAuthentication(builder);
        // Calls to the portal's own api/ routes get a status code instead of the sign-in redirect.
        builder.Services.PostConfigure<CookieAuthenticationOptions>(Saml2Constants.AuthenticationScheme, options =>
        {
            // PostConfigure runs after every Configure call, so these handlers win over any that
            // ConfigureAuthentication set for this cookie scheme.
            options.Events.OnRedirectToLogin = context => ApiCookieRedirectHandler.HandleRedirectToLogin(context);
            options.Events.OnRedirectToAccessDenied = context => ApiCookieRedirectHandler.HandleRedirectToAccessDenied(context);
        });

        builder.Services.AddAuthorization();
        builder.Services.AddControllersWithViews();
        // Razor pages are looked up under /src/App, so the fallback page "/_Host" below resolves
        // inside that folder.
        builder.Services.AddRazorPages(options => options.RootDirectory = "/src/App");
        builder.Services.AddServerSideBlazor();
        // Used by services through IMemoryCache. This is separate from the distributed cache that
        // backs the session.
        builder.Services.AddMemoryCache();
        // The session SessionStorageService reads and writes (return addresses, the document
        // tables' paused refresh).
        builder.Services.AddDistributedMemoryCache();
        builder.Services.AddSession();

        // Scans two assemblies: the portal's own and the one holding SessionStorageService.
        builder.Services.AddClassesWithLifetimeAttribute(typeof(Program).Assembly);
        builder.Services.AddClassesWithLifetimeAttribute(typeof(SessionStorageService).Assembly);

        // Injected by their own type.
        builder.Services.AddScoped<DialogService>();
        builder.Services.AddScoped<ToastService>();
        builder.Services.AddScoped<LoaderService>();
        builder.Services.AddScoped<SessionStorageService>();
        builder.Services.AddScoped<SortingService>();
        builder.Services.AddScoped<ExportDialogCoordinator>();
        builder.Services.AddScoped<IThroughputExportService, ThroughputExportService>();
        // Replaces the framework's AuthenticationStateProvider. In Blazor Server a scoped service
        // lives as long as one circuit, so each circuit gets its own provider.
        builder.Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();

        // One tracker is shared by every circuit. Each circuit gets its own scoped handler, which
        // reports to that shared tracker.
        builder.Services.AddSingleton<CircuitTracker>();
        builder.Services.AddScoped<CircuitHandler, CircuitTrackingCircuitHandler>();
        // Runs in the background from host start until shutdown.
        builder.Services.AddHostedService<ResourceMetricsBackgroundService>();

        // Each options type is bound from the configuration section named after it, for example
        // the ErrorRateLimitOptions section.
        builder.Services.Configure<ErrorRateLimitOptions>(builder.Configuration.GetSection(nameof(ErrorRateLimitOptions)));
        builder.Services.Configure<TrackedExportSettings>(builder.Configuration.GetSection(nameof(TrackedExportSettings)));
        builder.Services.Configure<DossierThroughputSelectionSettings>(builder.Configuration.GetSection(nameof(DossierThroughputSelectionSettings)));

        // The sign-in endpoints of AuthController, per client address.
        builder.Services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // One fixed window per client address. With the defaults of 20 permits and a 1-minute
            // window, the 21st request from one address within the minute is rejected. Requests
            // with no remote address all share the "unknown" partition.
            options.AddPolicy("AuthPolicy", context => RateLimitPartition.GetFixedWindowLimiter(
                context.Connection.RemoteIpAddress?.ToString() ?? "unknown",
                _ => new FixedWindowRateLimiterOptions
                {
                    PermitLimit = builder.Configuration.GetValue("AuthRateLimit:PermitLimit", 20),
                    Window = TimeSpan.FromMinutes(builder.Configuration.GetValue("AuthRateLimit:WindowInMinutes", 1)),
                }));
            // Runs after the 429 status is set and only adds an audit entry. The audit service is
            // resolved from the request's own services because this delegate has no scope of its
            // own.
            options.OnRejected = (context, _) =>
            {
                var http = context.HttpContext;
                http.RequestServices.GetRequiredService<ISecurityAuditService>().LogRateLimitExceeded(
                    http.Connection.RemoteIpAddress?.ToString() ?? "unknown", http.Request.Path, http.Connection.RemoteIpAddress?.ToString());
                return ValueTask.CompletedTask;
            };
        });

        return builder;
    }

    public static WebApplication BuildApp(WebApplicationBuilder builder)
    {
        var app = builder.Build();

        // In development no handler is added here, so unhandled exceptions reach the framework's
        // developer exception page.
        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error");
        }

        // Both custom middlewares sit inside the exception handler, so anything they throw still
        // reaches /Error outside development.
        app.UseMiddleware<ExceptionHandlingMiddleware>();
        app.UseMiddleware<ErrorRateLimitingMiddleware>();
        // Static files are served before routing and authorization, so file requests end here
        // without a sign-in check.
        app.UseStaticFiles();
        app.UseRouting();
        // Session comes after routing and before the rate limiter, SAML and endpoints, so all of
        // these see the loaded session.
        app.UseSession();
        // Placed after UseRouting so the endpoint, and with it the "AuthPolicy" named on the
        // AuthController endpoints, is known when limits are applied.
        app.UseRateLimiter();
        // Authentication runs here, before UseAuthorization, so the user is set before any policy
        // is checked.
        app.UseSaml2();
        app.UseAuthorization();

        app.MapStaticAssets();
        app.MapControllers();
        app.MapRazorPages();
        // The layout asks the API for the signed-in user, so the pages are for signed-in users
        // only (the host page carries [Authorize]): anyone else is sent to the sign-in endpoint.
        app.MapBlazorHub().RequireAuthorization();
        // Any path no controller, page or asset matched is served by the host page. This lets
        // Blazor routes survive a reload or a direct link.
        app.MapFallbackToPage("/_Host");

        return app;
    }
}
