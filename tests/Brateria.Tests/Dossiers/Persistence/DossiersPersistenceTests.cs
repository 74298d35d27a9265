/*
 * Runs the Dossiers repositories against a PostgreSQL fixture. `BuildProvider` registers the
 * module's data access. It also registers each concrete repository class that carries the scoped
 * lifetime attribute, under every interface that class implements. Each `Use` call opens its own
 * scope, so every repository call resolves its services in a fresh scope. The helpers create a new
 * tenant, user and dossier with fresh Guids for each test. Queries that filter by tenant therefore
 * see only that test's data, even though all tests share one database.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Extensions;
using DocumentEntity = Brateria.Dossiers.Domain.Entities.Document;
using DossierEntity = Brateria.Dossiers.Domain.Entities.Dossier;

namespace Brateria.Tests.Dossiers.Persistence;

/// <summary>
/// The Dossiers repositories' own SQL against PostgreSQL with the shipped schema: the document
/// number allocation, the duplicate counts, the throughput list and the search by date.
/// </summary>
public sealed class DossiersPersistenceTests(PostgresServer server) : IClassFixture<PostgresServer>, IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test builds its own
    /// provider, and `Dispose` releases it.
    /// </summary>
    private readonly ServiceProvider _provider = BuildProvider(server.ConnectionString);

    public void Dispose() => _provider.Dispose();

    [Fact]
    public async Task ConcurrentDocumentsOfOneDossierGetDistinctConsecutiveNumbers()
    {
        var (dossierId, userId) = await CreateDossierAsync();

        // The eight creates run at the same time, each in its own scope. The numbers they set on
        // the entities must sort to exactly 1 through 8, with no repeats and no gaps.
        var numbers = await Task.WhenAll(Enumerable.Range(0, 8).Select(async _ =>
        {
            var document = NewDocument(dossierId, userId, "hash");
            await Use<IDocumentRepository>(r => r.CreateDocumentAsync(document));
            return document.DocumentId;
        }));

        Assert.Equal(Enumerable.Range(1, 8), numbers.OrderBy(n => n));
    }

    [Fact]
    public async Task ADocumentForAnUnknownDossierIsRefusedAndNotStored()
    {
        var (_, userId) = await CreateDossierAsync();
        // `int.MaxValue` is used as a dossier id that no test has created.
        var document = NewDocument(dossierId: int.MaxValue, userId, "hash");

        await Assert.ThrowsAsync<InvalidOperationException>(() => Use<IDocumentRepository>(r => r.CreateDocumentAsync(document)));

        // A count of zero for that id confirms the refused document was not stored.
        Assert.Equal(0, await Use<IDocumentRepository, int>(r => r.GetDocumentCountByDossierId(int.MaxValue)));
    }

    [Fact]
    public async Task DuplicateCountsCountTheOtherKeptDocumentsWithTheSameHash()
    {
        var (dossierId, userId) = await CreateDossierAsync();
        var first = NewDocument(dossierId, userId, "same");
        var second = NewDocument(dossierId, userId, "same");
        // The deleted copy shares the hash but is not counted. So `first` and `second` each see
        // one other kept document, not two, and "other" sees none.
        var deleted = NewDocument(dossierId, userId, "same");
        deleted.IsDeleted = true;
        var single = NewDocument(dossierId, userId, "other");
        foreach (var document in new[] { first, second, deleted, single })
        {
            await Use<IDocumentRepository>(r => r.CreateDocumentAsync(document));
        }

        await Use<IDocumentRepository>(r => r.SetDuplicateCountOfDossier(dossierId));

        // The batch read with 0 and 10 returns all four documents, which is enough to find each
        // one by Id.
        var counts = await Use<IDocumentRepository, IReadOnlyCollection<DocumentEntity>>(r => r.GetDocumentsByDossierIdBatchedAsNoTracking(dossierId, 0, 10));
        Assert.Equal(1, counts.Single(d => d.Id == first.Id).DuplicateCount);
        Assert.Equal(1, counts.Single(d => d.Id == second.Id).DuplicateCount);
        Assert.Equal(0, counts.Single(d => d.Id == single.Id).DuplicateCount);
    }

    [Fact]
    public async Task ThroughputListsTheTenantsMatchingDossiersActiveInTheRangeWithTheirStatusHistory()
    {
        var (dossierId, userId, tenantExternalId) = await CreateDossierInTenantAsync("Harbour permits");
        var statusKey = Guid.NewGuid();
        await Use<IDossierStatusHistoryRepository>(async r =>
        {
            await r.AddStatusHistoryAsync(new DossierStatusHistory
            {
                DossierId = dossierId,
                DossierStatusKey = statusKey,
                StatusValueSnapshot = "In progress",
                StartDateUtc = DateTime.UtcNow,
                CreatedByUserId = userId
            });
            // The status history row is added first and then written by
            // `UpdateDossierStatusHistory`.
            await r.UpdateDossierStatusHistory();
        });
        // This second dossier is in a tenant of its own, and the total of 1 shows it is left out.
        await CreateDossierAsync();

        // The lowercase search "harbour" finds "Harbour permits", so the match ignores case. The
        // only date given is tomorrow, which keeps a dossier created now inside the range.
        var (dossiers, total) = await Use<IDossierRepository, (IReadOnlyCollection<DossierThroughputDetails>, int)>(r =>
            r.GetFilteredDossierThroughputDetailsAsync(tenantExternalId, null, Array.Empty<Guid>(), "harbour", null, new(),
                null, DateOnly.FromDateTime(DateTime.UtcNow).AddDays(1), false, null, null));

        Assert.Equal(1, total);
        var dossier = Assert.Single(dossiers);
        // The dossier's `DossierNumber` is its database Id.
        Assert.Equal(dossierId, dossier.DossierNumber);
        Assert.Equal(statusKey, Assert.Single(dossier.StatusRows).StatusKey);
    }

    [Fact]
    public async Task ThroughputLeavesOutLiveDossiersOfAnotherUserOrDeadlineState()
    {
        var userExternalId = Guid.NewGuid();
        var (dossierId, _, tenantExternalId) = await CreateDossierInTenantAsync("Harbour permits", userExternalId);

        // `Find` changes only the user and the single deadline status, so each empty result comes
        // from that one filter.
        Task<(IReadOnlyCollection<DossierThroughputDetails> Dossiers, int)> Find(Guid? user, DeadlineStatus deadline) =>
            Use<IDossierRepository, (IReadOnlyCollection<DossierThroughputDetails>, int)>(r =>
                r.GetFilteredDossierThroughputDetailsAsync(tenantExternalId, user, Array.Empty<Guid>(), "harbour", null, [deadline], null, null, false, null, null));

        // A deadline 30 days ahead counts as `WithinTerm` and not as `Expired`.
        Assert.Equal(dossierId, Assert.Single((await Find(userExternalId, DeadlineStatus.WithinTerm)).Dossiers).DossierNumber);
        Assert.Empty((await Find(Guid.NewGuid(), DeadlineStatus.WithinTerm)).Dossiers);
        Assert.Empty((await Find(userExternalId, DeadlineStatus.Expired)).Dossiers);
    }

    [Fact]
    public async Task DossiersAreCountedByTheirCreationDate()
    {
        var (_, _, tenantExternalId) = await CreateDossierInTenantAsync("Dossier");
        // Dates are passed as yyyy-MM-dd strings. Today's UTC date matches the dossier's
        // `CreatedAt`, and yesterday's does not.
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        var yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");

        var found = await Use<IDossierRepository, int>(r => r.CountAllFilteredDossiersAsync(tenantExternalId, today, null, null));
        var notFound = await Use<IDossierRepository, int>(r => r.CountAllFilteredDossiersAsync(tenantExternalId, yesterday, null, null));

        Assert.Equal((1, 0), (found, notFound));
    }

    [Fact]
    public async Task FilteredDossiersAreListedByTheirDeadlineState()
    {
        var (dossierId, _, tenantExternalId) = await CreateDossierInTenantAsync("Dossier");

        Task<IReadOnlyCollection<DossierEntity>> List(DeadlineStatus deadline) =>
            Use<IDossierRepository, IReadOnlyCollection<DossierEntity>>(r => r.GetAllFilteredDossiersAsync(tenantExternalId, selectedDeadlines: [deadline]));

        Assert.Equal(dossierId, Assert.Single(await List(DeadlineStatus.WithinTerm)).Id);
        Assert.Empty(await List(DeadlineStatus.Expired));
    }

    [Fact]
    public async Task AUsersDossiersAreFoundByTheirCreationDate()
    {
        var userExternalId = Guid.NewGuid();
        var (_, _, tenantExternalId) = await CreateDossierInTenantAsync("Dossier", userExternalId);
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        var yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");

        // The two trailing arguments are passed as null, and `null!` only silences the nullable
        // warning.
        var found = await Use<IUserRepository, int>(r => r.CountUserFilteredDossiers(tenantExternalId, userExternalId, today, null!, null!));
        var notFound = await Use<IUserRepository, int>(r => r.CountUserFilteredDossiers(tenantExternalId, userExternalId, yesterday, null!, null!));

        Assert.Equal((1, 0), (found, notFound));
    }

    [Fact]
    public async Task TheShippedSchemaScriptIsTheOneTheModelGives()
    {
        // The shipped script's leading "--" comment lines are skipped so it lines up with the
        // generated script.
        var shipped = (await System.IO.File.ReadAllLinesAsync(PostgresServer.SchemaScriptPath()))
            .SkipWhile(line => line.StartsWith("--"));

        using var scope = _provider.CreateScope();
        var context = (DbContext)scope.ServiceProvider.GetRequiredService(ContextType);
        // The generated script is split on '\n' and each trailing '\r' is trimmed, so a difference
        // in line endings alone does not fail the comparison.
        var generated = context.Database.GenerateCreateScript().Split('\n').Select(line => line.TrimEnd('\r'));

        Assert.Equal(generated.ToArray(), shipped.ToArray());
    }

    /// <summary>
    /// The context type is looked up by its full name. Passing `true` makes `GetType` throw if the
    /// name is not found.
    /// </summary>
    private static readonly Type ContextType = typeof(DossiersServiceCollectionExtensions).Assembly
        .GetType("Brateria.Dossiers.Persistence.Context.DossiersDbContext", true)!;

    private static ServiceProvider BuildProvider(string connectionString)
    {
        IServiceCollection services = new ServiceCollection();
        services.AddLogging();
        services.AddDataAccessDossiers(connectionString);
        // Only non-abstract classes in the repositories namespace that carry
        // `ScopedLifetimeAttribute` are registered.
        foreach (var type in typeof(DossiersServiceCollectionExtensions).Assembly.GetTypes()
                     .Where(t => t is { IsClass: true, IsAbstract: false, Namespace: "Brateria.Dossiers.Persistence.Repositories" }
                                 && t.GetCustomAttribute<ScopedLifetimeAttribute>() != null))
        {
            foreach (var contract in type.GetInterfaces())
            {
                services.AddScoped(contract, type);
            }
        }

        return services.BuildServiceProvider();
    }

    private async Task<(int DossierId, int UserId)> CreateDossierAsync()
    {
        var (dossierId, userId, _) = await CreateDossierInTenantAsync("Dossier");
        return (dossierId, userId);
    }

    private async Task<(int DossierId, int UserId, Guid TenantExternalId)> CreateDossierInTenantAsync(string name, Guid? userExternalId = null)
    {
        var tenantExternalId = Guid.NewGuid();
        var tenantId = await Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = tenantExternalId }));
        var userId = await Use<IUserRepository, int>(r => r.CreateUserAsync(new User { ExternalId = userExternalId ?? Guid.NewGuid(), TenantId = tenantId }));
        // `Id = 0` leaves the key to the database, and the Id it returns is what the tests use.
        var dossierId = await Use<IDossierRepository, int>(r => r.CreateDossierAsync(new DossierEntity
        {
            Id = 0,
            TenantId = tenantId,
            Name = name,
            ApplicantName = "Applicant",
            Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30),
            CreatedByUserId = userId,
            CreatedAt = DateTime.UtcNow,
            UserStatusKey = Guid.NewGuid(),
            IsRemoved = false,
            ProjectId = 1,
            WorkflowId = 1,
            AccountId = 1
        }));
        return (dossierId, userId, tenantExternalId);
    }

    /// <summary>
    /// Documents differ only by dossier, uploader and the hash that the duplicate count compares.
    /// </summary>
    private static DocumentEntity NewDocument(int dossierId, int userId, string hash) => new()
    {
        DossierId = dossierId,
        UploadedAt = DateTime.UtcNow,
        UploadedByUserId = userId,
        State = DocumentState.New,
        FileName = "file",
        OriginalFileName = "file.pdf",
        OriginalFileExtension = ".pdf",
        OriginalFileCreatedBy = "author",
        DocumentHash = hash,
        RefusalGroundsFromRemoving = "",
        SystemNote = "",
        HierarchyString = ""
    };

    /// <summary>
    /// Each call gets a new scope that is disposed when the action finishes, so no state carries
    /// over from one repository call to the next.
    /// </summary>
    private async Task Use<TService>(Func<TService, Task> action) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    private async Task<TResult> Use<TService, TResult>(Func<TService, Task<TResult>> action) where TService : notnull
    {
        using var scope = _provider.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}
