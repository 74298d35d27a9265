/*
 * Builds a DI container that wires the Users module as the API does, but on in-memory stores with
 * a fresh database name per host. The constructor registers data access, MediatR, the
 * lifetime-attributed classes, token settings and a claims provider that reads the caller from one
 * shared HttpContextAccessor, which SignIn updates. Seed, Read and Send each open their own scope,
 * so every call gets a fresh UsersDbContext and nothing seeded stays tracked in a handler's
 * context. Disposing the host disposes the provider and the services it built.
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
using Brateria.Core.Settings;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Extensions;
using Brateria.Users.Context;
using Brateria.Users.Extensions;

namespace Brateria.Tests.Users;

/// <summary>
/// The Users module as the API wires it: the in-memory data access, MediatR over the Users
/// assembly, the lifetime-attributed classes under their interfaces, the IdP id providers, and the
/// claims mapping and internal token settings of the authentication configuration.
/// </summary>
internal sealed class UsersHost : IDisposable
{
    /// <summary>
    /// Supplied as Token:SecretKey in the in-memory configuration below.
    /// </summary>
    public const string SecretKey = "users-tests-secret-key-of-32-chars-at-least";

    private readonly ServiceProvider _provider;
    /// <summary>
    /// The same accessor backs the singleton registration and the claims provider factory. SignIn
    /// is synchronous because HttpContextAccessor keeps the context in an AsyncLocal, and a value
    /// set inside an awaited async method would not flow back to the test.
    /// </summary>
    private readonly HttpContextAccessor _accessor = new();

    public UsersHost()
    {
        IServiceCollection services = new ServiceCollection();
        var assembly = typeof(UsersServiceCollectionExtensions).Assembly;
        services.AddLogging();
        // A new Guid as database name keeps each host's rows apart from every other host.
        services.AddDataAccessInMemoryUsers(Guid.NewGuid().ToString());
        services.AddIdPIdProviders();
        // Removing a user from a tenant also unassigns them in the Dossiers store.
        services.AddDataAccessInMemoryDossiers(Guid.NewGuid().ToString());
        // The repository type is loaded by name; throwOnError true makes a missing type fail host
        // construction.
        services.AddScoped(typeof(IDossierRepository),
            typeof(DossiersServiceCollectionExtensions).Assembly.GetType("Brateria.Dossiers.Persistence.Repositories.DossierRepository", true)!);
        services.AddScoped<ICorrelationIdProvider, TestCorrelationIdProvider>();
        services.AddMediatR(c => c.RegisterServicesFromAssembly(assembly));
        // Each concrete class with ScopedLifetimeAttribute is registered as scoped under every
        // interface it implements; classes without the attribute are skipped.
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            if (type.GetCustomAttribute<ScopedLifetimeAttribute>() == null) continue;
            foreach (var contract in type.GetInterfaces())
                services.Add(new ServiceDescriptor(contract, type, ServiceLifetime.Scoped));
        }

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Token:Issuer"] = "brateria-tests",
            ["Token:Audience"] = "brateria-api",
            ["Token:SecretKey"] = SecretKey
        }).Build();
        services.AddSingleton<IConfiguration>(configuration);
        // Each claim type maps to itself, so Principal's claims and the token test's lookups use
        // the same names.
        services.AddSingleton(new AuthenticationSettings
        {
            Configuration = configuration.GetSection("Token"),
            ClaimsMapping = new Dictionary<string, string>
            {
                ["UserName"] = "UserName",
                ["IdentityProviderTenantId"] = "IdentityProviderTenantId",
                ["UserUniqueIdentifier"] = "UserUniqueIdentifier",
                ["Groups"] = "Groups"
            }
        });

        services.AddSingleton<IHttpContextAccessor>(_accessor);
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(_accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));

        _provider = services.BuildServiceProvider();
        // An empty principal at start means a request sent before SignIn still finds an
        // HttpContext, just one with no claims.
        SignIn(new ClaimsPrincipal());
    }

    /// <summary>
    /// The caller of the next requests; call it from the test method itself so the context flows.
    /// </summary>
    public void SignIn(ClaimsPrincipal user) => _accessor.HttpContext = new DefaultHttpContext { User = user };

    /// <summary>
    /// The three identity claims are always added, the tenant and user-id claims only when given,
    /// and one Groups claim per group. The non-empty authentication type makes the identity count
    /// as authenticated.
    /// </summary>
    public static ClaimsPrincipal Principal(Guid idpTenantId, string uniqueIdentifier, string userName,
        Guid? virtualTenantId = null, Guid? userExternalId = null, params string[] groups)
    {
        var claims = new List<Claim>
        {
            new("IdentityProviderTenantId", idpTenantId.ToString()),
            new("UserUniqueIdentifier", uniqueIdentifier),
            new("UserName", userName)
        };
        if (virtualTenantId != null) claims.Add(new Claim("VirtualTenantId", virtualTenantId.ToString()!));
        if (userExternalId != null) claims.Add(new Claim("UserExternalId", userExternalId.ToString()!));
        claims.AddRange(groups.Select(g => new Claim("Groups", g)));
        return new ClaimsPrincipal(new ClaimsIdentity(claims, "test"));
    }

    public async Task Seed(Action<UsersDbContext> add)
    {
        using var scope = _provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<UsersDbContext>();
        add(context);
        // Everything the action added is saved in one SaveChangesAsync call.
        await context.SaveChangesAsync();
    }

    public async Task<T> Read<T>(Func<UsersDbContext, T> read)
    {
        using var scope = _provider.CreateScope();
        // The delegate runs synchronously, so a query must be materialized inside it (Count,
        // Single, ToList); the context is disposed when the scope ends.
        return await Task.FromResult(read(scope.ServiceProvider.GetRequiredService<UsersDbContext>()));
    }

    public async Task<T> Send<T>(IRequest<T> request)
    {
        using var scope = _provider.CreateScope();
        // Awaiting inside the using keeps the scope and its context alive until the handler
        // finishes.
        return await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
    }

    public async Task Send(IRequest request)
    {
        using var scope = _provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
    }

    public void Dispose() => _provider.Dispose();
}

/// <summary>
/// One correlation id per scope, as the API's provider keeps it per request.
/// </summary>
internal sealed class TestCorrelationIdProvider : ICorrelationIdProvider
{
    /// <summary>
    /// Random per instance; registered as scoped, so each scope gets its own id.
    /// </summary>
    private string _correlationId = Guid.NewGuid().ToString();
    public string GetOrCreateCorrelationId() => _correlationId;
    public string GetCorrelationId() => _correlationId;
    public void SetCorrelationId(string correlationId) => _correlationId = correlationId;
}
