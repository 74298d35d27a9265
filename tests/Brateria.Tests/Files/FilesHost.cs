/*
 * Builds a dependency-injection container for the Files module so that tests run commands, queries
 * and notifications through the module's real handlers and services. Each host gets its own
 * in-memory store and a fresh temporary folder. The constructor registers everything and builds
 * one root provider. Every Send, Publish or With call then opens its own scope, so scoped services
 * such as the storage service and data access live for exactly that one call. Dispose tears down
 * the provider first and then deletes the whole temporary tree.
 */
using System.Reflection;
using System.Security.Claims;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Core.Providers;
using Brateria.Files.Configuration;
using Brateria.Files.Extensions;
using Brateria.Files.Services;

namespace Brateria.Tests.Files;

/// <summary>
/// The Files module as the API wires it: the in-memory data access, MediatR over the Files
/// assembly, the lifetime-attributed classes under their interfaces, and the file-system storage
/// over a temp folder (or the database storage).
/// </summary>
internal sealed class FilesHost : IDisposable
{
    /// <summary>
    /// Root provider, built once in the constructor; every helper creates a scope from it rather
    /// than resolving scoped services from the root.
    /// </summary>
    private readonly ServiceProvider _provider;

    public string Root { get; }
    public FileSettings Settings { get; }

    public FilesHost(ClaimsPrincipal? user = null, IDictionary<string, string?>? configuration = null, bool databaseStorage = false)
    {
        // A unique temp directory per host keeps tests that run in parallel from sharing files,
        // and Dispose deletes it recursively.
        Root = Directory.CreateTempSubdirectory("brateria-files-").FullName;
        // Both roots sit under Root, so one recursive delete covers them; only FilesRoot is
        // created here.
        Settings = new FileSettings { FilesRoot = Path.Combine(Root, "files"), SystemFilesRoot = Path.Combine(Root, "system") };
        Directory.CreateDirectory(Settings.FilesRoot);

        IServiceCollection services = new ServiceCollection();
        var assembly = typeof(FilesServiceCollectionExtensions).Assembly;
        services.AddLogging();
        // Configuration holds only the pairs passed in; with none, an empty in-memory
        // configuration is still registered so that IConfiguration resolves.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(configuration ?? new Dictionary<string, string?>()).Build());
        // A fresh GUID string is passed for each host, so two hosts never hand the same name to
        // the in-memory data access.
        services.AddDataAccessInMemoryFiles(Guid.NewGuid().ToString());
        services.AddMediatR(c => c.RegisterServicesFromAssembly(assembly));
        // Scans every concrete class in the Files assembly and registers only those marked with a
        // lifetime attribute; unmarked classes are skipped.
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            // If a class carries both attributes, Scoped wins; a class with neither gives null.
            var lifetime = type.GetCustomAttribute<ScopedLifetimeAttribute>() != null ? ServiceLifetime.Scoped
                : type.GetCustomAttribute<SingletonLifetimeAttribute>() != null ? ServiceLifetime.Singleton
                : (ServiceLifetime?)null;
            if (lifetime == null) continue;
            // Each implemented interface except IDisposable becomes its own contract, so a class
            // with three interfaces gets three type-based registrations, and each resolves to a
            // separate instance.
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        // This registration comes after the scan, so it is the last one for IFileStorageService
        // and is what GetRequiredService returns, even if an attributed class also implements that
        // interface.
        if (databaseStorage)
            services.AddScoped<IFileStorageService, DatabaseFileStorageService>();
        else
            services.AddScoped<IFileStorageService, DiskFileStorageService>();
        // Services receive the same Settings instance that the tests read their folders from.
        services.AddSingleton(Settings);

        // One accessor with one fixed HttpContext serves every scope, so every call runs as the
        // same user; without a user, the principal has no identity and is anonymous.
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = user ?? new ClaimsPrincipal() } };
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));

        _provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// The non-null authentication type "test" makes the identity authenticated; the principal
    /// carries the tenant and user claims and is meant to be passed as the constructor's user.
    /// </summary>
    public static ClaimsPrincipal SignedIn(Guid virtualTenantId, Guid userExternalId) =>
        new(new ClaimsIdentity(
            [new Claim("VirtualTenantId", virtualTenantId.ToString()), new Claim("UserExternalId", userExternalId.ToString())],
            "test"));

    /// <summary>
    /// The scope is disposed only after the awaited result, so handlers finish before their scoped
    /// services are released.
    /// </summary>
    public async Task<T> Send<T>(IRequest<T> request)
    {
        using var scope = _provider.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
    }

    public async Task Send(IRequest request)
    {
        using var scope = _provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
    }

    /// <summary>
    /// All handlers registered for the notification run through IPublisher inside one shared scope.
    /// </summary>
    public async Task Publish(INotification notification)
    {
        using var scope = _provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IPublisher>().Publish(notification);
    }

    /// <summary>
    /// Resolves one service in a fresh scope and passes it to the callback; the scope stays open
    /// until the callback's task completes, and the service is disposed with the scope.
    /// </summary>
    public async Task<T> With<TService, T>(Func<TService, Task<T>> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>
    /// Wraps the bytes as a form upload with the field name "file"; Headers must be set first
    /// because FormFile's ContentType setter writes into them.
    /// </summary>
    public static IFormFile Upload(string fileName, byte[] content, string contentType = "application/pdf") =>
        new FormFile(new MemoryStream(content), 0, content.Length, "file", fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = contentType
        };

    public void Dispose()
    {
        // The provider is disposed before the folder is deleted, so its services are released
        // before their files disappear.
        _provider.Dispose();
        Directory.Delete(Root, true);
    }
}
