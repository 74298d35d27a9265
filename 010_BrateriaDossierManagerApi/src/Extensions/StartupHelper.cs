/*
 * Configures and starts the dossier manager web API: SetupBuilder registers logging, data access,
 * Elasticsearch, file storage, Seq, Swagger and authentication on the builder, and BuildApp then
 * builds the app and lays out the middleware pipeline. ConfigureSecrets and SeedTenants are called
 * separately by the host program with the same builder. RunSecretsTool reuses the secret-provider
 * setup with a plain generic host so a console tool can run without the web pipeline. Most
 * settings are read from configuration, and missing or invalid values throw during startup rather
 * than at first use.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;
using Brateria.Core.Providers;
using Brateria.Core.Settings;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.DossierManager.Security.Extensions;
using Brateria.DossierManager.Security.Tools;
using Brateria.Connectors.ElasticSearch.Services;
using Brateria.Files.Configuration;
using Brateria.Files.Services;
using Brateria.Settings.Extensions;
using Brateria.Users.Extensions;
using Brateria.Files.Extensions;
using Brateria.Dossiers.Extensions;
using Brateria.DossierManager.Api.HealthChecks;
using Brateria.DossierManager.Contracts.V1.Constants;
using Brateria.DossierManager.Api.Middleware;
using Brateria.Dossiers.Services;
using Brateria.Dossiers.Abstractions;
using Serilog;
using Serilog.Context;
using Serilog.Filters;

namespace Brateria.DossierManager.Api.Extensions;

public static class StartupHelper
{
    /// <summary>
    /// Used as the instance name whenever configuration has no InstanceName key.
    /// </summary>
    public const string DefaultApplicationPrefix = "Brateria.DossierManager.Api";

    /// <summary>
    /// The order mostly does not matter for registrations, because the Serilog callback in
    /// SetupLogging runs only when the host is built. By then ConfigureLogicProjectServices has
    /// already registered the ICorrelationIdProvider that the callback resolves.
    /// </summary>
    public static void SetupBuilder(WebApplicationBuilder builder)
    {
        builder.Services.AddDossiersServices();
        SetupLogging(builder);
        ConfigureLogicProjectServices(builder.Services);
        ConfigureElasticSearch(builder, builder.Services);
        SetupDatabaseAccess(builder);
        ConfigureSwaggerOpenApi(builder);
        // Both Aspose licenses are read from the same license file. This happens during builder
        // setup, before any request can use the Cells or Pdf libraries.
        new Aspose.Cells.License().SetLicense("Aspose.Total.NET.lic");
        new Aspose.Pdf.License().SetLicense("Aspose.Total.NET.lic");
        builder.ConfigureAuthentication();
        builder.ConfigureServices();
        SetupFileStorage(builder);
        ConfigureSeqForAccess(builder);
        builder.Services.AddApplicationHealthChecks();
    }

    /// <summary>
    /// The secret provider is added only when SecretProvider:Mode has a non-blank value. Security
    /// services are registered either way, keyed by the instance name.
    /// </summary>
    public static void ConfigureSecrets(WebApplicationBuilder builder)
    {
        var instanceName = builder.Configuration["InstanceName"] ?? DefaultApplicationPrefix;

        var mode = builder.Configuration["SecretProvider:Mode"];
        if (!string.IsNullOrWhiteSpace(mode))
        {
            builder.Configuration.AddBrateriaSecretProvider(instanceName, builder.Environment.EnvironmentName);
        }

        builder.Services.AddBrateriaSecurity(instanceName);
        builder.Services.AddDossierManagerAuthenticationConfiguration();
    }

    /// <summary>
    /// Returns the tool's exit code. The first command-line argument is dropped before the rest is
    /// passed on, so args must hold at least one element or the range throws.
    /// </summary>
    public static int RunSecretsTool(string[] args)
    {
        var builder = Host.CreateApplicationBuilder();

        var instanceName = builder.Configuration["InstanceName"] ?? DefaultApplicationPrefix;

        var mode = builder.Configuration["SecretProvider:Mode"];
        if (!string.IsNullOrWhiteSpace(mode))
        {
            builder.Configuration.AddBrateriaSecretProvider(instanceName, builder.Environment.EnvironmentName);
        }

        builder.Services.AddBrateriaSecurity(instanceName);

        // The host is disposed when the tool returns, which releases the services it built.
        using (var host = builder.Build())
        {
            var tool = new SecretsManagementTool(host, Console.Out);
            return tool.Run(args[1..]);
        }
    }

    /// <summary>
    /// Middleware runs in the order it is added. The correlation id is set up before the exception
    /// handler so that handled errors can carry it. Authentication runs before the user-id step so
    /// that context.User is filled in when that step reads it.
    /// </summary>
    public static WebApplication BuildApp(WebApplicationBuilder builder)
    {
        var app = builder.Build();

        var authenticationConfiguration = builder.Configuration.GetSection("Authentication:Configuration");

        app.UseMiddleware<CorrelationIdMiddleware>();
        app.UseMiddleware<ExceptionHandlingMiddleware>();
        app.UseHangfireRecurringJobs();
        app.UseSwagger();
        // The Swagger UI OAuth client id comes from the same Authentication:Configuration section
        // used for sign-in. Its implicit flow needs no client secret, and the page would show it
        // to every visitor, so none is given.
        app.UseSwaggerUI(options =>
        {
            options.OAuthAppName("Swagger Client");
            // With Authentication:Configuration:ClientId missing, the indexer yields null and no
            // client id is passed to the UI.
            options.OAuthClientId(authenticationConfiguration["ClientId"]);
        });

        app.UseHttpsRedirection();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseSerilogRequestLogging();
        // When the request's "sub" claim is present, it is added to the Serilog log context for
        // the rest of the pipeline. Anonymous requests pass through without that property.
        app.Use(async (context, next) =>
        {
            var userId = context.User?.FindFirst("sub")?.Value;

            if (!string.IsNullOrEmpty(userId))
            {
                using (LogContext.PushProperty("UserId", userId))
                {
                    await next();
                }
            }
            else
            {
                await next();
            }
        });
        app.MapApplicationHealthChecks();
        // Every controller endpoint requires an authorized user. The health-check endpoints are
        // mapped separately and are not covered by this call.
        app.MapControllers().RequireAuthorization();
        return app;
    }

    /// <summary>
    /// The two semicolon-separated lists are paired by position, and empty entries are dropped
    /// first. For example, "id1;id2;" and "A;B" both give two items, so id1 is seeded with A and
    /// id2 with B. Either list missing, or a count mismatch, throws before anything is seeded. An
    /// id that is not a valid GUID makes new Guid throw partway through the loop.
    /// </summary>
    public static void SeedTenants(WebApplication app, WebApplicationBuilder builder)
    {
        var authenticationConfiguration = builder.Configuration.GetSection("Authentication:Configuration");
        var allowedTenantIds = authenticationConfiguration["AllowedTenantIds"]?.Split(";", StringSplitOptions.RemoveEmptyEntries).ToList();
        var tenantNames = authenticationConfiguration["AllowedTenantNames"]?.Split(";", StringSplitOptions.RemoveEmptyEntries).ToList();

        if (allowedTenantIds == null || tenantNames == null || allowedTenantIds.Count != tenantNames.Count)
        {
            throw new ArgumentException("AllowedTenantIds and AllowedTenantNames must match.");
        }

        for (int i = 0; i < allowedTenantIds.Count; i++)
        {
            var tenantIdStr = allowedTenantIds[i];
            var tenantName = tenantNames[i];
            app.SeedUsersTenant(new Guid(tenantIdStr), tenantName);
        }
    }

    private static void SetupLogging(WebApplicationBuilder builder)
    {
        builder.Services.AddHttpContextAccessor();

        // The callback builds a separate service provider from the current registrations to get
        // the HTTP context accessor and the correlation-id provider for the enricher.
        builder.Host.UseSerilog((context, loggerConfig) =>
        {
            var serviceProvider = builder.Services.BuildServiceProvider();

            var httpContext = serviceProvider.GetRequiredService<IHttpContextAccessor>();
            var correlationIdProvider = serviceProvider.GetRequiredService<ICorrelationIdProvider>();

            // Log events whose RequestPath contains any of the three substrings are dropped. The
            // match is a case-sensitive substring test, so "/health" also matches longer paths
            // that start with it.
            loggerConfig.ReadFrom.Configuration(context.Configuration)
                .Enrich.FromLogContext()
                .Enrich.WithClientIp()
                .Enrich.With(new LogEnricher(httpContext, correlationIdProvider))
                .Enrich
                .WithProperty("Application", "dossier-manager-api")
                .Filter.ByExcluding(Matching.WithProperty<string>("RequestPath",
                    path => path.ToString().Contains("api/settings/v1/masterdata/dossieruserstatus")))
                .Filter.ByExcluding(Matching.WithProperty<string>("RequestPath",
                    path => path.ToString().Contains("api/settings/v1/masterdata/subsetuserstatus")))
                .Filter.ByExcluding(Matching.WithProperty<string>("RequestPath",
                    path => path.ToString().Contains("/health")));
        });
    }

    /// <summary>
    /// Settings come from the ElasticSearchSettings section. Each required field is checked for
    /// null one at a time, and the first missing one throws with that field's name.
    /// </summary>
    private static void ConfigureElasticSearch(WebApplicationBuilder builder, IServiceCollection services)
    {
        var elasticSettings = builder.Configuration.GetSection(nameof(ElasticSearchSettings)).Get<ElasticSearchSettings>();
        if (elasticSettings == null) throw new RequiredPropertyIsNullException(nameof(elasticSettings));
        if (elasticSettings.Uris == null) throw new RequiredPropertyIsNullException(nameof(elasticSettings.Uris));
        if (elasticSettings.Username == null) throw new RequiredPropertyIsNullException(nameof(elasticSettings.Username));
        if (elasticSettings.Password == null) throw new RequiredPropertyIsNullException(nameof(elasticSettings.Password));
        if (elasticSettings.Environment == null) throw new RequiredPropertyIsNullException(nameof(elasticSettings.Environment));
        builder.Services.AddSingleton(elasticSettings);
        // The constants are initialized with the validated environment before the client is
        // registered.
        ElasticSearchConstants.Initialize(elasticSettings.Environment);
        // Uris is parsed as a single absolute URI. A value holding several addresses or a relative
        // path fails here.
        var settings = new Elastic.Clients.Elasticsearch.ElasticsearchClientSettings(
                new Uri(elasticSettings.Uris))
            .Authentication(new Elastic.Transport.BasicAuthentication(elasticSettings.Username,
                elasticSettings.Password));
        services.AddSingleton(new Elastic.Clients.Elasticsearch.ElasticsearchClient(settings));
        services.AddScoped<IElasticService, ElasticService>();
    }

    private static void ConfigureLogicProjectServices(IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped<ICorrelationIdProvider, CorrelationIdProvider>();
    }

    /// <summary>
    /// A missing RunInMemoryDatabase key reads as false, so a real database is used by default. All
    /// four in-memory stores share one database name.
    /// </summary>
    private static void SetupDatabaseAccess(WebApplicationBuilder builder)
    {
        var useInMemoryDatabase = builder.Configuration.GetValue<bool>("RunInMemoryDatabase");
        if (useInMemoryDatabase)
        {
            builder.Services.AddDataAccessInMemoryDossiers("databaseName");
            builder.Services.AddDataAccessInMemoryFiles("databaseName");
            builder.Services.AddDataAccessInMemoryUsers("databaseName");
            builder.Services.AddDataAccessInMemorySettings("databaseName");
        }
        else
        {
            // The same DossierManager connection string backs all four data-access areas.
            var connectionString = builder.Configuration.GetRequiredConnectionString("DossierManager");
            builder.Services.AddDataAccessDossiers(connectionString);
            builder.Services.AddDataAccessFiles(connectionString);
            builder.Services.AddDataAccessUsers(connectionString);
            builder.Services.AddDataAccessSettings(connectionString);
        }
    }

    /// <summary>
    /// Only the Database and InFileSystem values are accepted; any other value throws.
    /// </summary>
    private static void SetupFileStorage(WebApplicationBuilder builder)
    {
        var fileStorageType = builder.Configuration.GetValue<FileStorageServiceType>("FileStorageServiceType");

        switch (fileStorageType)
        {
            case FileStorageServiceType.Database:
                builder.Services.AddScoped<IFileStorageService, DatabaseFileStorageService>();
                break;
            // For disk storage, both root directories must already exist at startup. Neither is
            // created here.
            case FileStorageServiceType.InFileSystem:
                builder.Services.AddScoped<IFileStorageService, DiskFileStorageService>();
                var filesRoot = builder.Configuration.GetRequiredString("FileStorageFilesRoot");
                var systemFilesRoot = builder.Configuration.GetRequiredString("FileStorageSystemFilesRoot");
                if (!Directory.Exists(filesRoot))
                {
                    throw new DirectoryNotFoundException("FileStorageFilesRoot is not configured correctly");
                }

                if (!Directory.Exists(systemFilesRoot))
                {
                    throw new DirectoryNotFoundException("FileStorageSystemFilesRoot is not configured correctly");
                }

                builder.Services.AddSingleton(new FileSettings
                {
                    FilesRoot = filesRoot,
                    SystemFilesRoot = systemFilesRoot
                });
                break;
            default:
                throw new ArgumentException("FileStorageServiceType has not a correct value");
        }
    }

    /// <summary>
    /// Seq settings must include both Uri and ApiKeyToken. The validated settings object is
    /// registered as a singleton for the functional logging service.
    /// </summary>
    private static void ConfigureSeqForAccess(WebApplicationBuilder builder)
    {
        var seqSettings = builder.Configuration.GetSection(nameof(SeqSettings)).Get<SeqSettings>();
        if (seqSettings == null) throw new RequiredPropertyIsNullException(nameof(seqSettings));
        if (seqSettings.Uri == null) throw new RequiredPropertyIsNullException(nameof(seqSettings.Uri));
        if (seqSettings.ApiKeyToken == null) throw new RequiredPropertyIsNullException(nameof(seqSettings.ApiKeyToken));
        builder.Services.AddSingleton(seqSettings);
        builder.Services.AddScoped<IFunctionalLoggingService, SeqFunctionalLoggingService>();
    }

    private static void ConfigureSwaggerOpenApi(WebApplicationBuilder builder)
    {
        var azureAdConfig = builder.Configuration.GetSection("Authentication:Configuration");

        builder.Services.AddSwaggerGen(options =>
        {
            var scopeKeyAndValue = new Dictionary<string, string>
                { { "api://" + azureAdConfig["ClientId"] + "/Read.Access", "User read permission" } };

            // Full type names are used as schema ids so that types with the same short name in
            // different namespaces do not clash in the generated document.
            options.CustomSchemaIds(x => x.FullName);

            //https://learn.microsoft.com/en-us/aspnet/core/tutorials/getting-started-with-swashbuckle?view=aspnetcore-6.0&tabs=visual-studio
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "oauth2" },
                        Scheme = "oauth2",
                        Name = "oauth2",
                        In = ParameterLocation.Header
                    },
                    new List<string>()
                }
            });

            // The scheme id "oauth2" must match the Id in the requirement above so that the
            // reference resolves.
            options.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.OAuth2,

                Flows = new OpenApiOAuthFlows()
                {
                    Implicit = new OpenApiOAuthFlow()
                    {
                        AuthorizationUrl =
                            new Uri("https://login.microsoftonline.com/common/oauth2/v2.0/authorize"),
                        TokenUrl = new Uri("https://login.microsoftonline.com/common/common/v2.0/token"),
                        Scopes = scopeKeyAndValue
                    }
                }
            });

            // System-to-system callers send the key in the X-API-key header.
            options.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
            {
                Description = "Api key for several system to system calls.",
                Type = SecuritySchemeType.ApiKey,
                Name = "X-API-key",
                In = ParameterLocation.Header,
                Scheme = "ApiKeyScheme",
            });
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                In = ParameterLocation.Header,
                Description = "Please enter token",
                Name = "Authorization",
                Type = SecuritySchemeType.Http,
                BearerFormat = "JWT",
                Scheme = "bearer"
            });
            // The oauth2, Bearer and ApiKey requirements are added as separate requirement
            // objects. In OpenAPI, separate objects are alternatives, so satisfying any one of
            // them is enough.
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    Array.Empty<string>()
                }
            });

            var openApiSecurityScheme = new OpenApiSecurityScheme
            {
                Reference = new OpenApiReference
                {
                    Type = ReferenceType.SecurityScheme,
                    Id = "ApiKey"
                },
                In = ParameterLocation.Header
            };

            var openApiSecurityRequirement = new OpenApiSecurityRequirement
            {
                { openApiSecurityScheme, new List<string>() }
            };

            options.AddSecurityRequirement(openApiSecurityRequirement);
        });
    }
}
