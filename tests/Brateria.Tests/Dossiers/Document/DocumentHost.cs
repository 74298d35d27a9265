using System.Reflection;
using System.Security.Claims;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Providers;
using Brateria.Core.Providers;
using Brateria.Core.Settings;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Extensions;
using DocumentEntity = Brateria.Dossiers.Domain.Entities.Document;
using DossierEntity = Brateria.Dossiers.Domain.Entities.Dossier;

namespace Brateria.Tests.Dossiers.Document;

/// <summary>
/// The Dossiers module as the API wires it for the document requests: the in-memory data access,
/// MediatR and the validators over the Dossiers assembly, the lifetime-attributed classes under
/// their interfaces, and the signed-in caller from claims. Documents are put in through the
/// module's own context, because the number allocation on create is PostgreSQL SQL.
/// </summary>
internal sealed class DocumentHost : IDisposable
{
    private static readonly Type ContextType = typeof(DossiersServiceCollectionExtensions).Assembly
        .GetType("Brateria.Dossiers.Persistence.Context.DossiersDbContext", true)!;

    private readonly ServiceProvider _provider;
    private readonly CallerAccessor _accessor = new();

    public Guid TenantExternalId { get; } = Guid.NewGuid();
    public int TenantId { get; private set; }
    public int UserId { get; private set; }

    private DocumentHost(string? connectionString, Action<IServiceCollection>? outside)
    {
        IServiceCollection services = new ServiceCollection();
        var assembly = typeof(DossiersServiceCollectionExtensions).Assembly;
        services.AddLogging();
        if (connectionString is null)
            services.AddDataAccessInMemoryDossiers(Guid.NewGuid().ToString());
        else
            services.AddDataAccessDossiers(connectionString);
        services.AddDossiersServices();
        services.AddMediatR(c => c.RegisterServicesFromAssembly(assembly));
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            foreach (var validator in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IValidator<>)))
                services.AddScoped(validator, type);
            var lifetime = type.GetCustomAttribute<ScopedLifetimeAttribute>() != null ? ServiceLifetime.Scoped
                : type.GetCustomAttribute<SingletonLifetimeAttribute>() != null ? ServiceLifetime.Singleton
                : (ServiceLifetime?)null;
            if (lifetime == null) continue;
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        services.AddSingleton<Common.Crosscutting.Interfaces.ITimestampProvider, TimestampProvider>();
        // The functional log reader is built by the document list handler; it is never asked here.
        services.AddSingleton(new SeqSettings { Uri = "http://127.0.0.1:5341", ApiKeyToken = "x" });
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Application:Name"] = "dossier-manager-api",
                ["SeqSettings:Uri"] = "http://127.0.0.1:5341",
                ["SeqSettings:ApiKeyToken"] = "x"
            })
            .Build());
        // The API's own provider lives in the API project; the test request keeps one id.
        services.AddScoped<ICorrelationIdProvider, RequestCorrelation>();
        services.AddSingleton<IHttpContextAccessor>(_accessor);
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(_accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));

        outside?.Invoke(services);

        _provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// A host with one tenant, one user in it signed in with the given roles, and one dossier.
    /// </summary>
    public static Task<(DocumentHost Host, int DossierId)> StartAsync(params string[] roles) => StartOnAsync(null, null, roles);


    /// <summary>
    /// The same on the PostgreSQL database given (the relational store the API runs on).
    /// </summary>
    public static Task<(DocumentHost Host, int DossierId)> StartOnAsync(string connectionString, params string[] roles) =>
        StartOnAsync(connectionString, null, roles);

    /// <summary>
    /// The same with the other modules and outside systems the test wires in.
    /// </summary>
    public static async Task<(DocumentHost Host, int DossierId)> StartOnAsync(string? connectionString,
        Action<IServiceCollection>? outside, params string[] roles)
    {
        var host = new DocumentHost(connectionString, outside);
        host.TenantId = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = host.TenantExternalId }));
        var userExternalId = Guid.NewGuid();
        host.UserId = await host.Use<IUserRepository, int>(r => r.CreateUserAsync(new User { ExternalId = userExternalId, TenantId = host.TenantId }));

        var claims = new List<Claim>
        {
            new("VirtualTenantId", host.TenantExternalId.ToString()),
            new("UserExternalId", userExternalId.ToString())
        };
        claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));
        host._accessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test")) };

        var dossier = new DossierEntity
        {
            Id = 0, Name = "Dossier Wob", ApplicantName = "Aanvrager", TenantId = host.TenantId, CreatedByUserId = host.UserId,
            CreatedAt = DateTime.UtcNow, Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30), UserStatusKey = Guid.NewGuid(),
            IsRemoved = false, ProjectId = 2, WorkflowId = 1, AccountId = 3
        };
        await host.WithContext(async context =>
        {
            context.Add(dossier);
            await context.SaveChangesAsync();
        });
        return (host, dossier.Id);
    }

    /// <summary>
    /// Stores a document as the upload leaves it once processed: its own root, numbered in turn.
    /// </summary>
    public async Task<DocumentEntity> AddDocumentAsync(int dossierId, string fileName, string[]? tags = null,
        DocumentState state = DocumentState.Anonymized, Action<DocumentEntity>? change = null)
    {
        var id = Guid.NewGuid();
        var number = 0;
        await WithContext(async context =>
            number = await context.Set<DocumentEntity>().CountAsync(d => d.DossierId == dossierId) + 1);
        var document = new DocumentEntity
        {
            Id = id,
            RootDocumentId = id,
            DossierId = dossierId,
            DocumentId = number,
            HierarchyString = number.ToString(),
            OrderIndex = number,
            FileName = fileName,
            OriginalFileName = fileName,
            OriginalFileExtension = Path.GetExtension(fileName),
            UploadedAt = DateTime.UtcNow,
            UploadedByUserId = UserId,
            State = state,
            Tags = tags ?? [],
            DocumentHash = Convert.ToHexString(Guid.NewGuid().ToByteArray())
        };
        change?.Invoke(document);
        await WithContext(async context =>
        {
            context.Add(document);
            await context.SaveChangesAsync();
        });
        return document;
    }

    public Task<DocumentEntity?> GetDocumentAsync(Guid id) =>
        Use<IDocumentRepository, DocumentEntity?>(r => r.GetDocumentByIdAsync(id)!);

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

    public async Task<T> Use<TService, T>(Func<TService, Task<T>> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    private async Task WithContext(Func<DbContext, Task> use)
    {
        using var scope = _provider.CreateScope();
        await use((DbContext)scope.ServiceProvider.GetRequiredService(ContextType));
    }

    public void Dispose() => _provider.Dispose();

    /// <summary>
    /// One caller for the whole test, so the claims reach handlers run from any async flow.
    /// </summary>
    private sealed class CallerAccessor : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get; set; }
    }

    private sealed class RequestCorrelation : ICorrelationIdProvider
    {
        private string? _id;
        public string GetOrCreateCorrelationId() => _id ??= Guid.NewGuid().ToString();
        public string GetCorrelationId() => _id ?? string.Empty;
        public void SetCorrelationId(string correlationId) => _id = correlationId;
    }
}
