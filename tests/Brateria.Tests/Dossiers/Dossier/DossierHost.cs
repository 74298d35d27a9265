/*
 * Builds the Dossiers module's dependency-injection container on an in-memory store or on
 * PostgreSQL, and plays the caller and the other modules for it. Every Send or Use opens a fresh
 * scope, so scoped services such as the data access are new per call, while singletons and the
 * host itself persist. StartOnAsync must run before any request: it creates the tenant and the
 * user and signs in, because the claims provider reads the caller from the accessor field. Nested
 * MediatR handlers answer the Settings and Users queries from the public lists and sets the test
 * fills.
 */
using System.Reflection;
using System.Security.Claims;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Providers;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Extensions;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Tests.Dossiers.Dossier;

/// <summary>
/// The Dossiers module as the API wires it: the in-memory data access, MediatR and the validators
/// over the Dossiers assembly, the lifetime-attributed classes under their interfaces, and the
/// signed-in caller from claims. The Settings and Users modules it asks are answered by the
/// handlers below, from what the test puts in.
/// </summary>
internal sealed class DossierHost : IDisposable
{
    /// <summary>
    /// Because this is static, each test run gets one random key for the in-progress status, shared
    /// by every host. Tests use it to refer to that status.
    /// </summary>
    public static readonly Guid InProgress = Guid.NewGuid();

    private readonly ServiceProvider _provider;
    private readonly CallerAccessor _accessor = new();

    public Guid TenantExternalId { get; } = Guid.NewGuid();
    public Guid UserExternalId { get; } = Guid.NewGuid();
    /// <summary>
    /// Set once by StartOnAsync to the internal id the user repository returns.
    /// </summary>
    public int UserId { get; private set; }

    /// <summary>The tenant's dossier statuses, as the Settings module answers them.</summary>
    public List<GetDossierUserStatusResponseDto> Statuses { get; } =
    [
        new() { Key = SystemSettingsConstants.DossierUserStatusNew, Value = "Nieuw" },
        new() { Key = InProgress, Value = "In behandeling" },
        new() { Key = SystemSettingsConstants.DossierUserStatusCompleted, Value = "Afgerond" }
    ];

    /// <summary>The notifications sent to the Users module.</summary>
    public List<CreateNotificationRequestDto> Notifications { get; } = [];

    /// <summary>The users the Users module reports as global administrators.</summary>
    public HashSet<Guid> GlobalAdmins { get; } = [];

    /// <summary>The members of each group, as the Users module answers them.</summary>
    public Dictionary<Guid, List<Guid>> GroupMembers { get; } = [];

    /// <summary>
    /// A null connection string selects the in-memory store under a new random name, so two hosts
    /// never share data.
    /// </summary>
    private DossierHost(string? connectionString)
    {
        IServiceCollection services = new ServiceCollection();
        var assembly = typeof(DossiersServiceCollectionExtensions).Assembly;
        services.AddLogging();
        if (connectionString is null)
            services.AddDataAccessInMemoryDossiers(Guid.NewGuid().ToString());
        else
            services.AddDataAccessDossiers(connectionString);
        services.AddMediatR(c => c.RegisterServicesFromAssembly(assembly));
        // Scans every concrete class of the Dossiers assembly. Validators are registered before
        // the attribute check, so a validator without a lifetime attribute is still found.
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            foreach (var validator in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IValidator<>)))
                services.AddScoped(validator, type);
            // When a class carries both attributes, Scoped wins. A class with neither attribute is
            // skipped for the interface registrations.
            var lifetime = type.GetCustomAttribute<ScopedLifetimeAttribute>() != null ? ServiceLifetime.Scoped
                : type.GetCustomAttribute<SingletonLifetimeAttribute>() != null ? ServiceLifetime.Singleton
                : (ServiceLifetime?)null;
            if (lifetime == null) continue;
            // Each interface gets its own descriptor. A singleton class implementing two
            // interfaces therefore yields one instance per interface, because the container
            // creates an instance per descriptor.
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        services.AddSingleton<Common.Crosscutting.Interfaces.ITimestampProvider, TimestampProvider>();
        // Registering the host itself lets the nested handlers take it through their constructors
        // and read the lists the test fills.
        services.AddSingleton(this);
        // These answer the queries and commands the Dossiers code sends to the Settings and Users
        // modules.
        services.AddTransient<IRequestHandler<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>, StatusesHandler>();
        services.AddTransient<IRequestHandler<CreateNotificationCommand, CreateNotificationResponseDto>, NotificationHandler>();
        services.AddTransient<IRequestHandler<GetUsersForGroupQuery, IEnumerable<Guid>>, GroupMembersHandler>();
        services.AddTransient<IRequestHandler<GetUserNamesByIdsQuery, IEnumerable<string>>, UserNamesHandler>();
        services.AddTransient<IRequestHandler<GetUsersByIdsQuery, GetUsersByIdsResponseDto>, UsersHandler>();

        // SignIn shares this same accessor instance, so a later sign-in changes the caller for
        // every request that follows.
        services.AddSingleton<IHttpContextAccessor>(_accessor);
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(_accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));

        _provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// A host with one tenant and one user in it, signed in with the given roles.
    /// </summary>
    public static Task<DossierHost> StartAsync(params string[] roles) => StartOnAsync(null, roles);

    /// <summary>
    /// The same on the PostgreSQL database given (the relational store the API runs on).
    /// </summary>
    public static async Task<DossierHost> StartOnAsync(string? connectionString, params string[] roles)
    {
        // Order matters: the tenant comes first, then the user in it, then the sign-in that names
        // both by external id.
        var host = new DossierHost(connectionString);
        var tenantId = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = host.TenantExternalId }));
        host.UserId = await host.AddUserAsync(host.UserExternalId, tenantId);
        host.SignIn(host.UserExternalId, roles);
        return host;
    }

    public async Task<int> AddUserAsync(Guid externalId, int? tenantId = null)
    {
        // Without a tenant id, the user joins the host's own tenant, which is looked up by its
        // external id.
        tenantId ??= (await Use<ITenantRepository, Tenant>(r => r.GetTenantByExternalTenantIdAsync(TenantExternalId))).Id;
        return await Use<IUserRepository, int>(r => r.CreateUserAsync(new User { ExternalId = externalId, TenantId = tenantId.Value }));
    }

    /// <summary>
    /// The caller of the next requests.
    /// </summary>
    public void SignIn(Guid userExternalId, params string[] roles)
    {
        // The two custom claims carry the external tenant and user ids; each role becomes a
        // standard role claim.
        var claims = new List<Claim>
        {
            new("VirtualTenantId", TenantExternalId.ToString()),
            new("UserExternalId", userExternalId.ToString())
        };
        claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));
        // Giving the identity an authentication type makes it count as authenticated. The whole
        // context is replaced, so earlier roles do not linger.
        _accessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test")) };
    }

    /// <summary>
    /// The default deadline is 30 days after today in UTC. The workflow, project and account ids
    /// are constants the tests do not vary.
    /// </summary>
    public async Task<int> CreateDossierAsync(string name = "Dossier Wob", DateOnly? deadline = null, bool deduplicate = false)
    {
        var response = await Send(new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto
            {
                DossierName = name,
                ApplicantName = "Aanvrager",
                Deadline = deadline ?? DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30),
                ExternalWorkflowId = 1,
                ProjectId = 2,
                AccountId = 3,
                Deduplicate = deduplicate
            }
        });
        // Throws if the response carries no dossier id.
        return response.DossierId!.Value;
    }

    /// <summary>
    /// Each request runs in its own scope, which is disposed once the handler finishes, so nothing
    /// scoped carries over between requests.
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
    /// Resolves one service in a fresh scope, to seed or inspect data outside the handlers.
    /// </summary>
    public async Task<T> Use<TService, T>(Func<TService, Task<T>> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task Use<TService>(Func<TService, Task> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public Task<Brateria.Dossiers.Domain.Entities.Dossier> GetDossierAsync(int dossierId) =>
        Use<IDossierRepository, Brateria.Dossiers.Domain.Entities.Dossier>(r => r.GetByDossierId(dossierId));

    /// <summary>
    /// Disposing the provider also disposes the singletons it created.
    /// </summary>
    public void Dispose() => _provider.Dispose();

    /// <summary>
    /// Keeps the caller in a plain field rather than per async flow, so a sign-in made inside the
    /// host's own async methods holds for the requests that follow.
    /// </summary>
    private sealed class CallerAccessor : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get; set; }
    }

    private sealed class StatusesHandler(DossierHost host) : IRequestHandler<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>
    {
        /// <summary>
        /// Hands out a copy of the list, so a test that changes Statuses afterwards does not alter
        /// a result already returned.
        /// </summary>
        public Task<IEnumerable<GetDossierUserStatusResponseDto>> Handle(GetDossierUserStatusesQuery request, CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<GetDossierUserStatusResponseDto>>(host.Statuses.ToList());
    }

    private sealed class NotificationHandler(DossierHost host) : IRequestHandler<CreateNotificationCommand, CreateNotificationResponseDto>
    {
        public Task<CreateNotificationResponseDto> Handle(CreateNotificationCommand request, CancellationToken cancellationToken)
        {
            // The lock guards the list in case handlers run at the same time. The notification is
            // taken as non-null.
            lock (host.Notifications) host.Notifications.Add(request.Notification!);
            return Task.FromResult(new CreateNotificationResponseDto { Id = Guid.NewGuid() });
        }
    }

    private sealed class GroupMembersHandler(DossierHost host) : IRequestHandler<GetUsersForGroupQuery, IEnumerable<Guid>>
    {
        /// <summary>
        /// An unknown group yields an empty list rather than null.
        /// </summary>
        public Task<IEnumerable<Guid>> Handle(GetUsersForGroupQuery request, CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<Guid>>(host.GroupMembers.GetValueOrDefault(request.ExternalGroupId) ?? []);
    }

    private sealed class UsersHandler(DossierHost host) : IRequestHandler<GetUsersByIdsQuery, GetUsersByIdsResponseDto>
    {
        /// <summary>
        /// Each requested id is echoed as both the login account id and the external user id. A
        /// user counts as a global administrator only if the id is listed in GlobalAdmins.
        /// </summary>
        public Task<GetUsersByIdsResponseDto> Handle(GetUsersByIdsQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(new GetUsersByIdsResponseDto
            {
                Users = request.Ids!.Select(id => new Brateria.Users.Contracts.V1.User.Dto.UserResponseDto
                {
                    UserLoginAccountId = id,
                    ExternalUserId = id,
                    IsGlobalAdmin = host.GlobalAdmins.Contains(id)
                }).ToList()
            });
    }

    private sealed class UserNamesHandler : IRequestHandler<GetUserNamesByIdsQuery, IEnumerable<string>>
    {
        /// <summary>
        /// Names are the ids as text, so tests can predict them without setup.
        /// </summary>
        public Task<IEnumerable<string>> Handle(GetUserNamesByIdsQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(request.Ids!.Select(id => id.ToString()));
    }
}
