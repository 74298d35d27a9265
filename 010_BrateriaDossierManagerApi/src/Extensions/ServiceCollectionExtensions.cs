/*
 * Registers the application's services and schedules its recurring background jobs.
 * ConfigureServices runs on the WebApplicationBuilder before Build and calls the other helpers:
 * attribute-driven scanning of several feature assemblies, MediatR and FluentValidation
 * registration, API-key middleware wiring, and Hangfire on PostgreSQL. UseHangfireRecurringJobs
 * runs later on the built application and resolves the job singletons registered here, so
 * ConfigureServices must have run first. One connection string feeds both Hangfire storage and
 * AskReply persistence.
 */
using System.Reflection;
using FluentValidation;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Dossiers.Extensions;
using Brateria.DossierManager.Api.Middleware;
using Brateria.DossierManager.Api.Validators;
using Brateria.DossierManager.Extensions;
using Brateria.Files.Extensions;
using Brateria.Users.Extensions;
using Scrutor;
using Swashbuckle.AspNetCore.SwaggerGen;
using Hangfire;
using Hangfire.PostgreSql;
using Brateria.AskReply.Application.Extensions;
using Brateria.AskReply.Infrastructure.Extensions;
using Brateria.AskReply.Persistence.Extensions;
using Brateria.AskReply.Presentation.Extensions;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Core.Constants;
using Brateria.DossierManager.BackgroundJobs;
using Brateria.Dossiers.BackgroundJobs;
using Brateria.Settings.Application;
using Brateria.Settings.Application.Extensions;
using Brateria.Settings.Extensions;

namespace Brateria.DossierManager.Api.Extensions;

public static class ServiceCollectionExtensions
{
    public static void ConfigureServices(this WebApplicationBuilder builder)
    {
        builder.Services.AddControllers(options =>
        {
            // With this formatter gone, a null returned from an action is written by the remaining
            // formatters, for JSON as null with status 200, instead of becoming a 204 No Content
            // response.
            options.OutputFormatters.RemoveType<HttpNoContentOutputFormatter>();
        });

        builder.Services.AddIdPIdProviders();

        builder.Services.AddEndpointsApiExplorer();

        // Registered validators run automatically during model binding of MVC actions, and
        // failures land in ModelState.
        builder.Services.AddFluentValidationAutoValidation();
        builder.Services.AddFluentValidationClientsideAdapters();

        builder.Services.AddHttpContextAccessor();

        // Binds a named configuration section; if the section is absent the options keep their
        // type defaults.
        builder.Services.Configure<BrateriaSystemUserConfiguration>(builder.Configuration.GetSection("BrateriaSystemUserConfiguration"));

        builder.Services.Configure<ProcessReprocessOptions>(builder.Configuration.GetSection("Enterprise:ProcessReprocessing"));

        builder.Services.AddEndpointsApiExplorer();

        builder.Services.AddSwaggerGen(options =>
        {
            // Each path is the assembly's simple name plus .xml in the base directory, so the
            // build must emit documentation files for the API, its contracts and the dossier
            // contracts assemblies.
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, $"{typeof(Program).Assembly.GetName().Name}.xml"));
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, $"{typeof(Contracts.V1.Constants.DossierManagerRouteConstants).Assembly.GetName().Name}.xml"));
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, $"{typeof(Dossiers.Contracts.V1.Constants.DossiersRouteConstants).Assembly.GetName().Name}.xml"));
        });

        builder.Services.AddDossierManagerSettings(builder.Configuration);

        AddApiKeyAuthorization(builder.Services);

        // The first scan covers the crosscutting assembly that defines the lifetime attributes;
        // the second also adds MediatR handlers and validators from this API assembly.
        AddClassesWithLifetimeAttribute(builder.Services, typeof(ScopedLifetimeAttribute).Assembly);
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(Program).Assembly);

        // Add Core
        AddClassesWithLifetimeAttribute(builder.Services, typeof(CustomClaimConstants).Assembly);

        // Add Dossiers
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(DossiersServiceCollectionExtensions).Assembly);

        // Add Files
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(FilesServiceCollectionExtensions).Assembly);

        // Add Users
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(UsersServiceCollectionExtensions).Assembly);

        // Add DossierManager
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(DossierManagerServiceCollectionExtensions).Assembly);
        
        // Add SettingsService
        AddMediatorValidatorsAndClassesWithLifetimeAttribute(builder.Services, typeof(SettingsServiceCollectionExtensions).Assembly);
        
        // Add proces reprocessing service
        AddClassesWithLifetimeAttribute(builder.Services, typeof(IProcessService).Assembly);

        var connectionString = builder.Configuration.GetRequiredConnectionString("DossierManager");
        
        // Registered as concrete singletons so UseHangfireRecurringJobs can resolve them from
        // app.ApplicationServices by their own type.
        builder.Services.AddSingleton<DailyMetricsJob>();
        builder.Services.AddSingleton<DailyExportCleanupJob>();
        builder.Services.AddSingleton<DailyDossierDeletionJob>();
        builder.Services.AddSingleton<MessagePollingBackgroundJob>();
        builder.Services.AddSingleton<CompressBackgroundJob>();
        builder.Services.AddHangfireServices(connectionString);

        builder.Services.InstallAskReplyPersistence(connectionString);
        builder.Services.InstallAskReplyInfrastructure(builder.Configuration);
        builder.Services.InstallAskReplyApplication(Brateria.AskReply.Application.ApplicationAssemblyReference.Assembly);
        builder.Services.InstallAskReplyPresentation();

        // Settings Feature
        builder.Services.InstallSettingsApplication(SettingsApplicationAssemblyReference.Assembly);
    }

    /// <summary>
    /// Three passes, one per lifetime attribute; publicOnly false brings in internal classes.
    /// Matches are registered under every interface they implement, not under their own type, so a
    /// class with no interface gets no usable registration. A class with two of the attributes is
    /// added under both lifetimes, and the later descriptor (transient after scoped after
    /// singleton) is what a single resolution returns.
    /// </summary>
    public static void AddClassesWithLifetimeAttribute(this IServiceCollection services, Assembly assembly)
    {
        services.Scan(scan =>
        {
            scan.FromAssemblies(assembly)
                .AddClasses(classes => classes.WithAttribute<SingletonLifetimeAttribute>(), publicOnly: false)
                .AsImplementedInterfaces()
                .WithSingletonLifetime()

                .AddClasses(classes => classes.WithAttribute<ScopedLifetimeAttribute>(), publicOnly: false)
                .AsImplementedInterfaces()
                .WithScopedLifetime()

                .AddClasses(classes => classes.WithAttribute<TransientLifetimeAttribute>(), publicOnly: false)
                .AsImplementedInterfaces()
                .WithTransientLifetime();
        });
    }

    public static void AddMediatorValidatorsAndClassesWithLifetimeAttribute(this IServiceCollection services, Assembly assembly)
    {
        // Registers this assembly's MediatR handlers; calling it once per feature assembly adds
        // each feature's handlers to the same container.
        services.AddMediatR(configuration =>
        {
            configuration.RegisterServicesFromAssembly(assembly);
        });

        // Validators are scoped, so they can take scoped dependencies such as per-request
        // services. Most are declared internal beside their handlers, so those are taken too.
        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Scoped, includeInternalTypes: true);

        AddClassesWithLifetimeAttribute(services, assembly);
    }

    public static void AddApiKeyAuthorization(this IServiceCollection services)
    {
        services.AddTransient<ApiKeyValidator>();

        services.AddTransient<ApiKeyAuthorizationMiddleware>(sp =>
        {
            // GetService returns null only if the ApiKeyValidator registration above is removed;
            // the exception then names the missing type.
            var validator =
                sp.GetService<ApiKeyValidator>() ?? throw new RequiredPropertyIsNullException(nameof(ApiKeyValidator));

            return new ApiKeyAuthorizationMiddleware(validator);
        });
    }

    public static IServiceCollection AddHangfireServices(this IServiceCollection services, string connectionString)
    {
        services.AddHangfire(options =>
        {
            // Jobs, state and the recurring schedule live in a Hangfire schema of the
            // DossierManager database; expired job records are checked for every five minutes.
            options.UsePostgreSqlStorage(storage => storage.UseNpgsqlConnection(connectionString), new PostgreSqlStorageOptions
            {
                SchemaName = "Hangfire",
                JobExpirationCheckInterval = TimeSpan.FromMinutes(5)
            });
        });

        // Hosts the job-processing server inside this web process, so it also executes queued
        // jobs.
        services.AddHangfireServer();

        return services;
    }

    public static IApplicationBuilder UseHangfireRecurringJobs(this IApplicationBuilder app)
    {
        // With no options, Hangfire serves the dashboard at /hangfire and allows only local
        // requests.
        app.UseHangfireDashboard();

        // Resolved from the root provider; a job type missing from ConfigureServices makes
        // GetRequiredService throw at startup.
        var dailyTaskJob = app.ApplicationServices.GetRequiredService<DailyMetricsJob>();
        var dailyExportCleanupJob = app.ApplicationServices.GetRequiredService<DailyExportCleanupJob>();
        var dailyDossierDeletionJob = app.ApplicationServices.GetRequiredService<DailyDossierDeletionJob>();
        var pollingService = app.ApplicationServices.GetRequiredService<MessagePollingBackgroundJob>();
        var compressJob = app.ApplicationServices.GetRequiredService<CompressBackgroundJob>();

        var recurringJobManager = app.ApplicationServices.GetRequiredService<IRecurringJobManager>();

        // Hangfire stores the called type and method, not this captured instance, and activates
        // the job again when it runs. AddOrUpdate under this ID replaces the stored entry on each
        // start, so renaming an ID leaves the old job in storage. Cron.Daily fires at midnight, in
        // UTC unless a time zone is given.
        recurringJobManager.AddOrUpdate(
            "daily-task-job",
            () => dailyTaskJob.DoWork(),
            Cron.Daily);

        recurringJobManager.AddOrUpdate(
            "daily-dossier-deletion-job",
            () => dailyDossierDeletionJob.DoWork(),
            Cron.Daily);

        recurringJobManager.AddOrUpdate(
            "daily-export-cleanup-job",
            () => dailyExportCleanupJob.DoWork(),
            Cron.Daily);

        // Fires every minute; a run that lasts longer than a minute can overlap with the next one.
        recurringJobManager.AddOrUpdate(
            "minutely-empty-dossier-pending-notification-queue",
            () => pollingService.DoWork(),
            Cron.Minutely);

        return app;
    }
}
