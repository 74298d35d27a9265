/*
 * Builds one service provider that holds both the Dossiers and Files modules for export scenarios.
 * The private constructor prepares a temp folder for file settings, a fixed signed-in principal
 * and all registrations. `StartAsync` is the only way to get an instance: it seeds the tenant in
 * the Files module and then the tenant, user and dossier in the Dossiers module.
 * `AddDocumentAsync` stores file contents through a Files command, then adds the document and its
 * file rows. Every call through `Send`, `Use` or `WithContext` runs in a new scope, so scoped
 * services such as the database contexts never carry over between calls. `Dispose` tears down the
 * provider and the temp folder.
 */
using System.Reflection;
using System.Security.Claims;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Providers;
using Brateria.Core.Providers;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Extensions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.Tenant.Command;
using Brateria.Files.Contracts.V1.Tenant.Dto;
using Brateria.Files.Extensions;
using Brateria.Files.Services;
using DocumentEntity = Brateria.Dossiers.Domain.Entities.Document;
using DossierEntity = Brateria.Dossiers.Domain.Entities.Dossier;
using FileEntity = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Tests.Dossiers.DossierExports;

/// <summary>
/// The Dossiers and Files modules in one container, as the API wires them for an export: both
/// in-memory data accesses, MediatR over both assemblies, their lifetime-attributed classes, the
/// file-system storage over a temp folder and one signed-in caller of one tenant known to both.
/// </summary>
internal sealed class ExportHost : IDisposable
{
    /// <summary>
    /// The Dossiers context type is looked up by name, with `throwOnError` true, so a missing type
    /// makes the class fail as soon as it is first used rather than at some later resolve.
    /// </summary>
    private static readonly Type ContextType = typeof(DossiersServiceCollectionExtensions).Assembly
        .GetType("Brateria.Dossiers.Persistence.Context.DossiersDbContext", true)!;

    private readonly ServiceProvider _provider;

    /// <summary>
    /// A fresh external tenant id per host; it goes into the caller's claims and into both modules'
    /// tenant records.
    /// </summary>
    public Guid TenantExternalId { get; } = Guid.NewGuid();
    /// <summary>
    /// `TenantId`, `UserId` and `DossierId` are set by `StartAsync`, and they stay zero on an
    /// instance that has not been through it.
    /// </summary>
    public int TenantId { get; private set; }
    public int UserId { get; private set; }
    public int DossierId { get; private set; }
    public FileSettings Settings { get; }

    private ExportHost()
    {
        // `CreateTempSubdirectory` makes a uniquely named folder with the given prefix, so hosts
        // do not share files. Only the files root is created here; the system root is just a path.
        var root = Directory.CreateTempSubdirectory("brateria-export-").FullName;
        Settings = new FileSettings { FilesRoot = Path.Combine(root, "files"), SystemFilesRoot = Path.Combine(root, "system") };
        Directory.CreateDirectory(Settings.FilesRoot);

        var userExternalId = Guid.NewGuid();
        // The principal carries the `VirtualTenantId` and `UserExternalId` claims. A non-empty
        // authentication type ("test") makes the identity count as authenticated.
        var accessor = new CallerAccessor
        {
            HttpContext = new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity(
                    [new Claim("VirtualTenantId", TenantExternalId.ToString()), new Claim("UserExternalId", userExternalId.ToString())], "test"))
            }
        };

        IServiceCollection services = new ServiceCollection();
        services.AddLogging();
        // An empty in-memory configuration, so any service asking for `IConfiguration` gets one
        // with no keys.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>()).Build());
        // Each module's in-memory data access gets a fresh random name on every host.
        services.AddDataAccessInMemoryDossiers(Guid.NewGuid().ToString());
        services.AddDataAccessInMemoryFiles(Guid.NewGuid().ToString());
        Assembly[] assemblies = [typeof(DossiersServiceCollectionExtensions).Assembly, typeof(FilesServiceCollectionExtensions).Assembly];
        // MediatR scans both module assemblies for handlers, so requests from either module go
        // through the same sender.
        services.AddMediatR(c => c.RegisterServicesFromAssemblies(assemblies));
        // Registers concrete classes by attribute. A class carrying the scoped attribute is
        // registered scoped even if it also carries the singleton attribute, and a class with
        // neither is skipped. Each interface the class implements, except `IDisposable`, gets its
        // own descriptor. For example, a scoped class implementing `IA`, `IB` and `IDisposable` is
        // registered twice, so `IA` and `IB` resolve to separate instances within a scope.
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            var lifetime = type.GetCustomAttribute<ScopedLifetimeAttribute>() != null ? ServiceLifetime.Scoped
                : type.GetCustomAttribute<SingletonLifetimeAttribute>() != null ? ServiceLifetime.Singleton
                : (ServiceLifetime?)null;
            if (lifetime == null) continue;
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        // These are added after the scan, so for a single resolve they win over any scanned class
        // registered for the same interface, since the container returns the last registration.
        services.AddSingleton<Common.Crosscutting.Interfaces.ITimestampProvider, TimestampProvider>();
        services.AddScoped<IFileStorageService, DiskFileStorageService>();
        services.AddSingleton(Settings);
        // The same accessor instance serves every scope, so every request sees the one caller.
        services.AddSingleton<IHttpContextAccessor>(accessor);
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));
        _provider = services.BuildServiceProvider();
        _userExternalId = userExternalId;
    }

    /// <summary>
    /// Kept so that `StartAsync` creates the user row with the same external id the claims carry.
    /// </summary>
    private readonly Guid _userExternalId;

    /// <summary>
    /// A host with the tenant in both modules, its user and one dossier.
    /// </summary>
    public static async Task<ExportHost> StartAsync()
    {
        // Order matters. The Files tenant is created through its command first, then the Dossiers
        // tenant, then the user that needs its `TenantId`, and last the dossier that needs both
        // ids.
        var host = new ExportHost();
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = host.TenantExternalId } });
        host.TenantId = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = host.TenantExternalId }));
        host.UserId = await host.Use<IUserRepository, int>(r => r.CreateUserAsync(new User { ExternalId = host._userExternalId, TenantId = host.TenantId }));
        // `Id` is 0 so the store assigns it on save. The deadline lies thirty days after creation.
        var dossier = new DossierEntity
        {
            Id = 0, IsRemoved = false, Name = "Dossier Wob", ApplicantName = "Aanvrager", TenantId = host.TenantId, CreatedByUserId = host.UserId,
            CreatedAt = DateTime.UtcNow, Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30), UserStatusKey = Guid.NewGuid(),
            ProjectId = 2, WorkflowId = 1, AccountId = 3
        };
        // The dossier goes straight through the context rather than a repository, in its own
        // scope.
        await host.WithContext(async context =>
        {
            context.Add(dossier);
            await context.SaveChangesAsync();
        });
        // `SaveChangesAsync` has filled in the generated id by now, which is read back from the
        // same entity object.
        host.DossierId = dossier.Id;
        return host;
    }

    /// <summary>
    /// A processed document with its stored files: a row per file in the Dossiers module and the
    /// content under the same id in the Files module.
    /// </summary>
    public async Task<DocumentEntity> AddDocumentAsync(string fileName, DocumentState state, params (FileType Type, byte[] Content)[] files)
    {
        // The document is its own root: `RootDocumentId` equals its `Id`.
        var id = Guid.NewGuid();
        var number = 0;
        // The next number is the count of documents already in the dossier plus one, so the first
        // document gets 1 and the third gets 3. The number feeds `DocumentId`, `HierarchyString`
        // and `OrderIndex` alike.
        await WithContext(async context => number = await context.Set<DocumentEntity>().CountAsync(d => d.DossierId == DossierId) + 1);
        // The name is split, so "besluit.pdf" gives `FileName` "besluit", `OriginalFileName`
        // "besluit.pdf" and extension ".pdf". The hash is a random `Guid`'s 16 bytes as 32 hex
        // characters.
        var document = new DocumentEntity
        {
            Id = id, RootDocumentId = id, DossierId = DossierId, DocumentId = number, HierarchyString = number.ToString(), OrderIndex = number,
            FileName = Path.GetFileNameWithoutExtension(fileName), OriginalFileName = fileName, OriginalFileExtension = Path.GetExtension(fileName),
            UploadedAt = DateTime.UtcNow, UploadedByUserId = UserId, State = state, Tags = [], IsFileNameInSync = true,
            DocumentHash = Convert.ToHexString(Guid.NewGuid().ToByteArray()), OriginalFileCreatedBy = "behandelaar", SystemNote = "",
            RefusalGroundsFromRemoving = ""
        };
        foreach (var (type, content) in files)
        {
            // Every file row takes the extension of the document's file name, whatever its file
            // type.
            var file = new FileEntity { Id = Guid.NewGuid(), DocumentId = id, FileType = type, Extension = Path.GetExtension(fileName) };
            document.Files.Add(file);
            // The file row's id is passed as `FileExternalId`, so both modules hold the content
            // under the same id. `Headers` must be assigned before `ContentType` because the
            // content-type setter writes into `Headers`, which a new `FormFile` leaves null.
            await Send(new CreateOrUpdateFileUnauthorizedCommand
            {
                File = new CreateOrUpdateFileUnauthorizedRequestDto
                {
                    DossierId = DossierId, FileExternalId = file.Id, ExternalTenantId = TenantExternalId,
                    FormFile = new FormFile(new MemoryStream(content), 0, content.Length, "file", fileName) { Headers = new HeaderDictionary(), ContentType = "application/pdf" }
                }
            });
        }
        // The document is saved only after every file has gone to the Files module. Its file rows,
        // attached through `document.Files`, are saved with it.
        await WithContext(async context =>
        {
            context.Add(document);
            await context.SaveChangesAsync();
        });
        return document;
    }

    /// <summary>
    /// The export folder sits under files root, tenant external id, dossier id and "Exports". For
    /// example, dossier 1 gives `…/files/&lt;tenant&gt;/1/Exports`.
    /// </summary>
    public string ExportsFolder => Path.Combine(Settings.FilesRoot, TenantExternalId.ToString(), DossierId.ToString(), "Exports");

    /// <summary>
    /// Each request runs in a new scope that is disposed once the handler's task has completed.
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
    /// The service is resolved in a new scope that is disposed before the caller sees the result,
    /// so the returned value must not rely on that scope's services staying alive.
    /// </summary>
    public async Task<T> Use<TService, T>(Func<TService, Task<T>> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>
    /// Resolves the Dossiers context by its reflected type and casts it to `DbContext`. Tracking
    /// does not carry between calls because each call has its own scope.
    /// </summary>
    private async Task WithContext(Func<DbContext, Task> use)
    {
        using var scope = _provider.CreateScope();
        await use((DbContext)scope.ServiceProvider.GetRequiredService(ContextType));
    }

    /// <summary>
    /// One caller for the whole test, kept in a plain field so it reaches every async flow.
    /// </summary>
    private sealed class CallerAccessor : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get; set; }
    }

    /// <summary>
    /// Removes the whole temp root, the parent of the files root, recursively. An `IOException`
    /// during deletion is ignored so cleanup does not fail the test.
    /// </summary>
    public void Dispose()
    {
        _provider.Dispose();
        try { Directory.Delete(Path.GetDirectoryName(Settings.FilesRoot)!, true); } catch (IOException) { }
    }
}
