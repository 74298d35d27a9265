/*
 * Builds the environment for the dossier-manager orchestration tests. DossierManagerServers is the
 * shared fixture: it starts a PostgreSQL server and an in-process processing server on a loopback
 * port, and reports the processes that server has stored. DossierManagerHost builds one
 * dependency-injection container per test over those servers. In it, the Settings, Users and Files
 * modules, Hangfire's client and the HTTP caller are answered from in-memory data that the test
 * sets through public properties. Every Send, Use, With and query helper opens its own scope, so
 * each call gets fresh scoped services and its own DbContext. Tests create a host with StartAsync,
 * which seeds and signs in a tenant and a user, and call Dispose when done.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;
using FluentValidation;
using Hangfire;
using Hangfire.Common;
using Hangfire.States;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Providers;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Core.Providers;
using Brateria.Core.Settings;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Extensions;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Stubs.ProcessingServer;
using Brateria.Tests.Dossiers.Persistence;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using DossierManagerAssembly = Brateria.DossierManager.Extensions.AssemblyReference;

namespace Brateria.Tests.DossierManager;

/// <summary>
/// One PostgreSQL server with the shipped Dossiers schema and one processing-system stand-in, on
/// loopback, for all the orchestration tests.
/// </summary>
public sealed class DossierManagerServers : IAsyncLifetime
{
    /// <summary>
    /// Initialized in InitializeAsync before the processing server starts, and disposed last.
    /// </summary>
    public PostgresServer Database { get; } = new();
    public WebApplication Processing { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        await Database.InitializeAsync();
        // Port 0 lets the operating system pick a free port. The host later reads the bound
        // address from Processing.Urls, so this fixture must have started before any host is
        // built.
        Processing = ProcessingServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        await Processing.StartAsync();
    }

    public async Task DisposeAsync()
    {
        // Teardown runs in the reverse order of startup: the processing server is stopped and
        // disposed first, then the database.
        await Processing.StopAsync();
        await Processing.DisposeAsync();
        await Database.DisposeAsync();
    }

    /// <summary>
    /// Resolves the processing server's own ProcessStore and copies All() into a list, so the
    /// caller gets a snapshot taken at the moment of the call.
    /// </summary>
    public IReadOnlyCollection<StoredProcess> Processes => Processing.Services.GetRequiredService<ProcessStore>().All().ToList();
}

/// <summary>
/// The orchestration module as the API wires it, over the Dossiers module it drives: MediatR and
/// the validators over both assemblies, the lifetime-attributed classes under their interfaces,
/// the Dossiers data on PostgreSQL, the processing-system connector, Hangfire's client on an
/// in-memory storage and the signed-in caller from claims. The Settings, Users and Files modules it
/// asks are answered by the handlers below, from what the test puts in.
/// </summary>
internal sealed class DossierManagerHost : IDisposable
{
    /// <summary>
    /// The DbContext type is found by name with throwOnError true. If the name is not found, this
    /// static initializer throws, and the first use of the class fails. The helpers below resolve
    /// this type and cast it to DbContext.
    /// </summary>
    private static readonly Type ContextType = typeof(DossiersServiceCollectionExtensions).Assembly
        .GetType("Brateria.Dossiers.Persistence.Context.DossiersDbContext", true)!;

    private readonly ServiceProvider _provider;
    /// <summary>
    /// Registered as the singleton IHttpContextAccessor and also passed straight to
    /// AuthenticatedCustomClaimsProvider. Because it is a plain property, every scope and thread
    /// sees the caller that StartAsync puts in it.
    /// </summary>
    private readonly CallerAccessor _accessor = new();

    /// <summary>The background jobs handed to Hangfire's client, with the state they were created in.</summary>
    public ConcurrentQueue<(Job Job, IState State)> Jobs { get; } = new();
    /// <summary>
    /// Fixed for the lifetime of the host. It is the tenant id in the caller's claims, the only
    /// tenant the workflow handlers answer for, and the tenant recorded for files stored by the
    /// authorized file command.
    /// </summary>
    public Guid TenantExternalId { get; } = Guid.NewGuid();
    /// <summary>
    /// The database ids of the tenant and user that StartAsync creates, which stay zero until
    /// StartAsync has run.
    /// </summary>
    public int TenantId { get; private set; }
    public int UserId { get; private set; }

    /// <summary>The caller's tenant as the Users module answers it; null: unknown there.</summary>
    public GetVirtualTenantResponseDto? VirtualTenant { get; set; }

    /// <summary>The tenant's anonymize and export workflows, as the Settings module answers them.</summary>
    public Dictionary<Guid, GetAnonymizeWorkflowResponseDto> AnonymizeWorkflows { get; } = [];
    /// <summary>
    /// Keyed by workflow id; an id that is not in the dictionary makes the handler answer null.
    /// </summary>
    public Dictionary<Guid, GetExportWorkflowResponseDto> ExportWorkflows { get; } = [];
    /// <summary>
    /// Returned for every unpack query, whatever the tenant, with the fixed ids 21, 22 and 23.
    /// </summary>
    public GetUnpackDocumentsWorkflowResponseDto UnpackWorkflow { get; } = new() { ProjectId = 21, WorkflowId = 22, AccountId = 23 };

    /// <summary>The files the Files module was given, by external id.</summary>
    public ConcurrentDictionary<Guid, StoredFile> Files { get; } = new();

    /// <summary>
    /// A separate temporary folder per host, so hosts running in parallel cannot overwrite each
    /// other's files. Keep creates it on the first write and Dispose deletes it.
    /// </summary>
    private readonly string _fileFolder = Path.Combine(Path.GetTempPath(), "dossiermanager-files-" + Guid.NewGuid().ToString("N"));

    private DossierManagerHost(DossierManagerServers servers)
    {
        IServiceCollection services = new ServiceCollection();
        services.AddLogging();
        // The Dossiers data access runs on the fixture's PostgreSQL connection string.
        services.AddDataAccessDossiers(servers.Database.ConnectionString);
        services.AddDossiersServices();
        var assemblies = new[] { typeof(DossiersServiceCollectionExtensions).Assembly, typeof(DossierManagerAssembly).Assembly };
        services.AddMediatR(c => c.RegisterServicesFromAssemblies(assemblies));
        // Scans every concrete class in the Dossiers and DossierManager assemblies for validators
        // and for the lifetime attributes.
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            // Each closed IValidator<T> that the class implements is registered as scoped. This
            // happens even when the class carries no lifetime attribute.
            foreach (var validator in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IValidator<>)))
                services.AddScoped(validator, type);
            // If a class has both attributes, Scoped wins. A class with neither attribute gets no
            // interface registrations.
            var lifetime = type.GetCustomAttribute<ScopedLifetimeAttribute>() != null ? ServiceLifetime.Scoped
                : type.GetCustomAttribute<SingletonLifetimeAttribute>() != null ? ServiceLifetime.Singleton
                : (ServiceLifetime?)null;
            if (lifetime == null) continue;
            // Registers the class under every interface except IDisposable. Each interface gets
            // its own descriptor with the implementation type, so resolving two interfaces of one
            // class gives two separate instances, even within one scope.
            foreach (var contract in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                services.Add(new ServiceDescriptor(contract, type, lifetime.Value));
        }
        services.AddSingleton<Common.Crosscutting.Interfaces.ITimestampProvider, TimestampProvider>();
        // The same Seq address and token are provided twice: as the typed SeqSettings object and
        // as keys in IConfiguration.
        services.AddSingleton(new SeqSettings { Uri = "http://127.0.0.1:5341", ApiKeyToken = "x" });
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Application:Name"] = "dossier-manager-api", ["SeqSettings:Uri"] = "http://127.0.0.1:5341", ["SeqSettings:ApiKeyToken"] = "x"
            })
            .Build());
        services.AddHttpClient();
        // BaseUrl is the address the processing server actually bound, so calls from
        // ProcessService reach that server's ProcessStore.
        services.Configure<ProcessReprocessOptions>(o => o.BaseUrl = servers.Processing.Urls.First());
        services.AddScoped<IProcessService, ProcessService>();
        // Hangfire's client is replaced by JobClient, which only records each created job in Jobs
        // and never runs it.
        services.AddSingleton<IBackgroundJobClient>(new JobClient(Jobs));
        services.AddSingleton<ICorrelationIdProvider, OneCorrelationId>();
        // The host itself is registered so that the handler classes below receive it through their
        // primary constructors and read its properties when they answer.
        services.AddSingleton(this);
        // These handlers answer the Settings, Users and Files queries and commands from host
        // properties and the host's file folder.
        services.AddTransient<IRequestHandler<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>, StatusesHandler>();
        services.AddTransient<IRequestHandler<GetVirtualTenantByIdQuery, GetVirtualTenantResponseDto>, VirtualTenantHandler>();
        services.AddTransient<IRequestHandler<GetAnonymizeWorkflowByIdQuery, GetAnonymizeWorkflowResponseDto>, WorkflowsHandler>();
        services.AddTransient<IRequestHandler<GetExportWorkflowByIdQuery, GetExportWorkflowResponseDto>, WorkflowsHandler>();
        services.AddTransient<IRequestHandler<GetUnpackDocumentsWorkflowQuery, GetUnpackDocumentsWorkflowResponseDto>, WorkflowsHandler>();
        services.AddTransient<IRequestHandler<CreateOrUpdateFileCommand>, FilesHandler>();
        services.AddTransient<IRequestHandler<CreateOrUpdateFileUnauthorizedCommand>, FilesHandler>();
        services.AddTransient<IRequestHandler<GetFilePathByExternalIdQuery, string>, FilesHandler>();
        services.AddTransient<IRequestHandler<GetFileByExternalIdQuery, GetFileResponseDto>, FilesHandler>();
        // The Files storage service is registered too, because the background job reads stored
        // files through it directly instead of through MediatR.
        services.AddTransient<Brateria.Files.Services.IFileStorageService, FileStorage>();
        services.AddSingleton<IHttpContextAccessor>(_accessor);
        // Built by hand with the shared accessor, a null logger and the container's correlation-id
        // provider, so the claims come from the HttpContext that StartAsync sets.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(p =>
            new AuthenticatedCustomClaimsProvider(_accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, p.GetRequiredService<ICorrelationIdProvider>()));

        // The provider is built once per host and disposed in Dispose.
        _provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// A host with one tenant and one user in it, signed in, and that tenant known to the Users
    /// module.
    /// </summary>
    public static async Task<DossierManagerHost> StartAsync(DossierManagerServers servers)
    {
        // The tenant is persisted before the user because the user needs TenantId. Each write runs
        // in its own scope, and only the returned database ids are kept.
        var host = new DossierManagerHost(servers);
        host.TenantId = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = host.TenantExternalId }));
        var userExternalId = Guid.NewGuid();
        host.UserId = await host.Use<IUserRepository, int>(r => r.CreateUserAsync(new User { ExternalId = userExternalId, TenantId = host.TenantId }));
        // The Users module will recognise this tenant, with deduplication off. A test can replace
        // or clear VirtualTenant to simulate an unknown tenant.
        host.VirtualTenant = new GetVirtualTenantResponseDto { Id = host.TenantExternalId, TenantName = "Gemeente", Deduplicate = false };
        // The claims carry the external ids as strings. Passing the authentication type "test"
        // makes the identity count as authenticated.
        host._accessor.HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity(
            [
                new Claim("VirtualTenantId", host.TenantExternalId.ToString()),
                new Claim("UserExternalId", userExternalId.ToString())
            ], "test"))
        };
        return host;
    }

    public static IFormFile Upload(string fileName, string content)
    {
        // The file is always typed application/pdf, whatever the name. Headers is set before
        // ContentType because FormFile stores the content type in Headers, which is null until
        // set.
        var bytes = System.Text.Encoding.UTF8.GetBytes(content);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = "application/pdf"
        };
    }

    /// <summary>
    /// Each request runs in a new scope that is disposed after the await. As a result, scoped
    /// services such as the DbContext carry no tracked entities from one call to the next.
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
    /// Resolves one service in a fresh scope. The scope is disposed once the returned task
    /// completes, so all work with the service must happen inside that task.
    /// </summary>
    public async Task<T> Use<TService, T>(Func<TService, Task<T>> use) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>
    /// Hands over the whole scoped provider for cases where several services must share one scope
    /// and one DbContext.
    /// </summary>
    public async Task<T> With<T>(Func<IServiceProvider, Task<T>> use)
    {
        using var scope = _provider.CreateScope();
        return await use(scope.ServiceProvider);
    }

    /// <summary>
    /// Reads without tracking and includes the document's files. SingleAsync throws if no document
    /// has this id.
    /// </summary>
    public async Task<Brateria.Dossiers.Domain.Entities.Document> GetDocumentAsync(Guid id)
    {
        using var scope = _provider.CreateScope();
        var context = (DbContext)scope.ServiceProvider.GetRequiredService(ContextType);
        return await context.Set<Brateria.Dossiers.Domain.Entities.Document>().AsNoTracking()
            .Include(d => d.Files).SingleAsync(d => d.Id == id);
    }

    /// <summary>
    /// Returns every document of the dossier with its files, or an empty list if there are none.
    /// </summary>
    public async Task<List<Brateria.Dossiers.Domain.Entities.Document>> GetDocumentsAsync(int dossierId)
    {
        using var scope = _provider.CreateScope();
        var context = (DbContext)scope.ServiceProvider.GetRequiredService(ContextType);
        return await context.Set<Brateria.Dossiers.Domain.Entities.Document>().AsNoTracking()
            .Include(d => d.Files).Where(d => d.DossierId == dossierId).ToListAsync();
    }

    /// <summary>
    /// Loads the dossier tracked so that SaveChangesAsync writes the removal flag and date to the
    /// database. It throws if the dossier does not exist.
    /// </summary>
    public async Task MarkRemovedAsync(int dossierId, DateOnly plannedRemovalDate)
    {
        using var scope = _provider.CreateScope();
        var context = (DbContext)scope.ServiceProvider.GetRequiredService(ContextType);
        var dossier = await context.Set<Brateria.Dossiers.Domain.Entities.Dossier>().SingleAsync(d => d.Id == dossierId);
        dossier.IsRemoved = true;
        dossier.PlannedRemovalDate = plannedRemovalDate;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Answers null when no dossier has this id, so a test can check whether a dossier was deleted.
    /// </summary>
    public async Task<Brateria.Dossiers.Domain.Entities.Dossier?> FindDossierAsync(int dossierId)
    {
        using var scope = _provider.CreateScope();
        var context = (DbContext)scope.ServiceProvider.GetRequiredService(ContextType);
        return await context.Set<Brateria.Dossiers.Domain.Entities.Dossier>().AsNoTracking().SingleOrDefaultAsync(d => d.Id == dossierId);
    }

    /// <summary>
    /// Disposes the container first, then deletes the file folder if any file was written to it.
    /// </summary>
    public void Dispose()
    {
        _provider.Dispose();
        if (Directory.Exists(_fileFolder)) Directory.Delete(_fileFolder, recursive: true);
    }

    /// <summary>
    /// Records what Keep wrote: the dossier, the tenant, the original file name, the text content
    /// and the path on disk.
    /// </summary>
    public sealed record StoredFile(int? DossierId, Guid? ExternalTenantId, string FileName, string Content, string Path);

    private sealed class CallerAccessor : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get; set; }
    }

    /// <summary>
    /// Create queues the job with its state and returns the queue length as the job id, so
    /// sequential creates get "1", "2" and so on. Any state change throws.
    /// </summary>
    private sealed class JobClient(ConcurrentQueue<(Job Job, IState State)> jobs) : IBackgroundJobClient
    {
        public string Create(Job job, IState state)
        {
            jobs.Enqueue((job, state));
            return jobs.Count.ToString();
        }

        public bool ChangeState(string jobId, IState state, string expectedState) => throw new NotSupportedException();
    }

    /// <summary>
    /// A single id for the whole container, because it is registered as a singleton.
    /// SetCorrelationId replaces it for every later caller.
    /// </summary>
    private sealed class OneCorrelationId : ICorrelationIdProvider
    {
        private string _id = Guid.NewGuid().ToString();
        public string GetOrCreateCorrelationId() => _id;
        public string GetCorrelationId() => _id;
        public void SetCorrelationId(string correlationId) => _id = correlationId;
    }

    /// <summary>
    /// Always answers the two user statuses, new and completed, with Dutch display values.
    /// </summary>
    private sealed class StatusesHandler : IRequestHandler<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>
    {
        public Task<IEnumerable<GetDossierUserStatusResponseDto>> Handle(GetDossierUserStatusesQuery request, CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<GetDossierUserStatusResponseDto>>(
            [
                new() { Key = SystemSettingsConstants.DossierUserStatusNew, Value = "Nieuw" },
                new() { Key = SystemSettingsConstants.DossierUserStatusCompleted, Value = "Afgerond" }
            ]);
    }

    /// <summary>
    /// Returns VirtualTenant only when the requested id equals its Id, and null otherwise. A null
    /// VirtualTenant therefore always gives null.
    /// </summary>
    private sealed class VirtualTenantHandler(DossierManagerHost host) : IRequestHandler<GetVirtualTenantByIdQuery, GetVirtualTenantResponseDto>
    {
        public Task<GetVirtualTenantResponseDto> Handle(GetVirtualTenantByIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(request.TenantId == host.VirtualTenant?.Id ? host.VirtualTenant! : null!);
    }

    /// <summary>
    /// The anonymize and export lookups answer only for the host's tenant, by workflow id, and give
    /// null for any other tenant or an unknown id. Id must have a value, or reading Value throws.
    /// </summary>
    private sealed class WorkflowsHandler(DossierManagerHost host) :
        IRequestHandler<GetAnonymizeWorkflowByIdQuery, GetAnonymizeWorkflowResponseDto>,
        IRequestHandler<GetExportWorkflowByIdQuery, GetExportWorkflowResponseDto>,
        IRequestHandler<GetUnpackDocumentsWorkflowQuery, GetUnpackDocumentsWorkflowResponseDto>
    {
        public Task<GetAnonymizeWorkflowResponseDto> Handle(GetAnonymizeWorkflowByIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(request.ExternalTenantId == host.TenantExternalId ? host.AnonymizeWorkflows.GetValueOrDefault(request.Id!.Value)! : null!);

        public Task<GetExportWorkflowResponseDto> Handle(GetExportWorkflowByIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(request.ExternalTenantId == host.TenantExternalId ? host.ExportWorkflows.GetValueOrDefault(request.Id!.Value)! : null!);

        public Task<GetUnpackDocumentsWorkflowResponseDto> Handle(GetUnpackDocumentsWorkflowQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(host.UnpackWorkflow);
    }

    /// <summary>The Files module's storage, for the background job that reads it directly.</summary>
    private sealed class FileStorage(DossierManagerHost host) : Brateria.Files.Services.IFileStorageService
    {
        /// <summary>
        /// Reuses FilesHandler's query handling, so the background job reads the same files the
        /// commands stored. Every other member throws NotSupportedException.
        /// </summary>
        public Task<GetFileResponseDto> GetFileAsync(GetFileByExternalIdQuery query) =>
            new FilesHandler(host).Handle(query, CancellationToken.None);

        public Task CreateOrUpdateFileAsync(CreateOrUpdateFileCommand command) => throw new NotSupportedException();
        public Task CreateOrUpdateFileUnauthorizedAsync(CreateOrUpdateFileUnauthorizedCommand command) => throw new NotSupportedException();
        public Task<string> GetFilePathAsync(Guid fileId, bool shouldExtract = false) => throw new NotSupportedException();
        public Task<CreateExportBatchResponseDto> CreateExportBatchAsync(CreateExportBatchCommand command) => throw new NotSupportedException();
        public Task<CreateJsonBatchResponseDto> CreateExportBatchAsync(CreateJsonBatchCommand command) => throw new NotSupportedException();
        public Task DeleteFileAsync(Guid fileId) => throw new NotSupportedException();
        public Task DeleteFilesByFileIds(IEnumerable<Guid> fileIds) => throw new NotSupportedException();
        public Task DeleteFilesByDossierId(int dossierId) => throw new NotSupportedException();
        public void Compress(Brateria.Files.DbModel.DiskFile file) => throw new NotSupportedException();
    }

    /// <summary>
    /// The two create commands store through Keep: the authorized one records the host's tenant and
    /// the unauthorized one records the tenant on the command. The queries read Files by external
    /// id, so an id that was never stored throws KeyNotFoundException.
    /// </summary>
    private sealed class FilesHandler(DossierManagerHost host) :
        IRequestHandler<CreateOrUpdateFileCommand>,
        IRequestHandler<CreateOrUpdateFileUnauthorizedCommand>,
        IRequestHandler<GetFilePathByExternalIdQuery, string>,
        IRequestHandler<GetFileByExternalIdQuery, GetFileResponseDto>
    {
        public Task Handle(CreateOrUpdateFileCommand request, CancellationToken cancellationToken) =>
            Keep(request.File!.FileExternalId!.Value, request.File.DossierId, host.TenantExternalId, request.File.FormFile!);

        public Task Handle(CreateOrUpdateFileUnauthorizedCommand request, CancellationToken cancellationToken) =>
            Keep(request.File!.FileExternalId!.Value, request.File.DossierId, request.File.ExternalTenantId, request.File.FormFile!);

        public Task<string> Handle(GetFilePathByExternalIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(host.Files[request.ExternalId!.Value].Path);

        public Task<GetFileResponseDto> Handle(GetFileByExternalIdQuery request, CancellationToken cancellationToken)
        {
            // FileContent is a read stream open on the file on disk, and whoever receives the DTO
            // owns it and must dispose it.
            var file = host.Files[request.ExternalId!.Value];
            return Task.FromResult(new GetFileResponseDto
            {
                DossierId = file.DossierId,
                FileExternalId = request.ExternalId,
                Extension = System.IO.Path.GetExtension(file.FileName),
                ContentType = "application/pdf",
                FileContent = System.IO.File.OpenRead(file.Path)
            });
        }

        /// <summary>
        /// Names the file after the external id plus the original extension, so an id X with
        /// "brief.pdf" is written as "X.pdf". The upload is read and written as text, and storing
        /// the same id again overwrites both the file on disk and the dictionary entry.
        /// </summary>
        private async Task Keep(Guid externalId, int? dossierId, Guid? tenantId, IFormFile formFile)
        {
            Directory.CreateDirectory(host._fileFolder);
            var path = System.IO.Path.Combine(host._fileFolder, externalId + System.IO.Path.GetExtension(formFile.FileName));
            using var reader = new StreamReader(formFile.OpenReadStream());
            var content = await reader.ReadToEndAsync();
            await System.IO.File.WriteAllTextAsync(path, content);
            host.Files[externalId] = new StoredFile(dossierId, tenantId, formFile.FileName, content, path);
        }
    }
}
