/*
 * Starts a separate ElasticServer process on a free loopback port and waits until it answers. It
 * then builds a dependency-injection container the way the API wires the AskReply services, with
 * an in-memory database and search turned on against that process. Each test indexes documents
 * over plain HTTP into default-documents-1, creates a search query through SearchQueryInterface,
 * and runs it through ISearchQueryService. It then reads the saved state and results back, each
 * step in a fresh scope. xUnit calls InitializeAsync before each test and DisposeAsync after it,
 * so every test gets its own process, port and database name.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Elastic.Clients.Elasticsearch;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Application;
using Brateria.AskReply.Application.Extensions;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchResult.Request;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Infrastructure.Extensions;
using Brateria.AskReply.Persistence.Context;
using Brateria.AskReply.Persistence.Repositories;
using Brateria.AskReply.Presentation.Extensions;
using Brateria.AskReply.Presentation.Interfaces;
using Brateria.DossierManager.Api.Extensions;
using Brateria.Dossiers.Extensions;
using Brateria.Core.Settings;

namespace Brateria.Tests.AskReply;

/// <summary>
/// A search query run against the Elasticsearch stand-in, started on a free loopback port.
/// </summary>
public sealed class AskReplySearchRunTests : IAsyncLifetime
{
    /// <summary>
    /// The server process; DisposeAsync kills it together with any child processes so it does not
    /// outlive the test.
    /// </summary>
    private Process _elastic = null!;
    private Uri _elasticUrl = null!;
    private ServiceProvider _provider = null!;

    public async Task InitializeAsync()
    {
        // Binding to port 0 lets the OS pick a free port; the listener is stopped straight away so
        // the server can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _elasticUrl = new Uri($"http://127.0.0.1:{port}/");

        // The server dll is expected in the test output directory and is started through the
        // dotnet host; --urls is given the address without its trailing slash.
        _elastic = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "ElasticServer.dll"), "--urls", _elasticUrl.ToString().TrimEnd('/') },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        // Both streams are redirected and drained asynchronously with empty handlers, so the
        // server cannot block on a full pipe that nobody reads.
        _elastic.OutputDataReceived += (_, _) => { };
        _elastic.ErrorDataReceived += (_, _) => { };
        _elastic.BeginOutputReadLine();
        _elastic.BeginErrorReadLine();

        using var http = new HttpClient { BaseAddress = _elasticUrl };
        // Polls the root until it succeeds. That allows up to 101 attempts 100 ms apart, about ten
        // seconds in all. At attempt 100 the filter no longer matches, so the HttpRequestException
        // escapes and setup fails. A non-success status also throws HttpRequestException through
        // EnsureSuccessStatusCode, so it is retried too.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                (await http.GetAsync("/")).EnsureSuccessStatusCode();
                break;
            }
            catch (HttpRequestException) when (attempt < 100)
            {
                await Task.Delay(100);
            }
        }

        var services = new ServiceCollection();
        services.AddLogging();
        // A fresh name per test; the AskReply context and the Dossiers data access are both given
        // it.
        var databaseName = Guid.NewGuid().ToString();
        services.AddDbContext<AskReplyDbContext>(o => o.UseInMemoryDatabase(databaseName));
        // The Dossiers data access the subset actions work through, as the API registers it.
        services.AddDataAccessInMemoryDossiers(databaseName);
        services.AddClassesWithLifetimeAttribute(typeof(DossiersServiceCollectionExtensions).Assembly);
        services.AddScoped<ISearchQueryRepository, SearchQueryRepository>();
        services.AddScoped<ISearchResultRepository, SearchResultRepository>();
        // Search is on, with a one-minute scroll duration for the paged run.
        services.AddSingleton(new ElasticSearchSettings { EnableElastic = true, ScrollDuration = "1m" });
        // One client instance, pointed at the process started above.
        services.AddSingleton(new ElasticsearchClient(new ElasticsearchClientSettings(_elasticUrl)));
        services.InstallAskReplyInfrastructure(new ConfigurationBuilder().Build());
        services.InstallAskReplyApplication(ApplicationAssemblyReference.Assembly);
        services.InstallAskReplyPresentation();
        _provider = services.BuildServiceProvider();
    }

    /// <summary>
    /// The container is disposed first; the server is then killed and awaited before its Process
    /// handle is released.
    /// </summary>
    public async Task DisposeAsync()
    {
        await _provider.DisposeAsync();
        _elastic.Kill(entireProcessTree: true);
        await _elastic.WaitForExitAsync();
        _elastic.Dispose();
    }

    /// <summary>
    /// Runs one step in a new scope and awaits it before the scope is disposed. Scoped services
    /// such as the DbContext therefore live for that step only, and each step reads what earlier
    /// steps saved instead of a context's tracked objects.
    /// </summary>
    private async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = _provider.CreateScope();
        return await work(scope.ServiceProvider);
    }

    [Fact]
    public async Task A_run_stores_every_hit_of_its_dossier_over_the_scroll_pages_and_completes()
    {
        // Twelve matching documents in dossier 7 take two pages of ten; dossier 8 and the
        // non-matching document stay out.
        using var http = new HttpClient { BaseAddress = _elasticUrl };
        // Filled by Put while indexing: only documentIds in dossier 7 whose content contains the
        // query word.
        var expected = new HashSet<Guid>();
        async Task Put(int dossierId, string content)
        {
            // id becomes the index _id, while documentId is the value the stored results are
            // compared against; routing uses the dossier id.
            var id = Guid.NewGuid();
            var documentId = Guid.NewGuid();
            if (dossierId == 7 && content.Contains("vergunning")) expected.Add(documentId);
            (await http.PutAsJsonAsync($"default-documents-1/_doc/{id}?routing={dossierId}",
                new { id, documentId, dossierId, content })).EnsureSuccessStatusCode();
        }
        for (var i = 0; i < 12; i++) await Put(7, $"besluit over de vergunning {i}");
        await Put(7, "een brief over iets anders");
        await Put(8, "besluit over de vergunning in een ander dossier");

        await InScope(sp => sp.GetRequiredService<SearchQueryInterface>().CreateSearchQuery(new CreateSearchQueryRequestDto
        {
            Query = "vergunning", DossierId = 7, UserId = Guid.NewGuid()
        }));
        // The created query is found by listing dossier 7; because the database is fresh,
        // Assert.Single also checks that creation stored exactly one query.
        var query = Assert.Single((await InScope(sp => sp.GetRequiredService<SearchQueryInterface>()
            .GetSearchQueriesForDossier(new GetSearchQueriesForDossierRequestDto { DossierId = 7 })))!);

        await InScope(async sp =>
        {
            // ProcessSearchQueryInBatches takes the repository entity rather than the DTO, loaded
            // in the same scope as the service that runs it.
            var searchQuery = await sp.GetRequiredService<ISearchQueryRepository>().GetById(query.Id);
            await sp.GetRequiredService<ISearchQueryService>().ProcessSearchQueryInBatches(searchQuery);
            // InScope needs a result, so the step returns a dummy 0.
            return 0;
        });

        var after = Assert.Single((await InScope(sp => sp.GetRequiredService<SearchQueryInterface>()
            .GetSearchQueriesForDossier(new GetSearchQueriesForDossierRequestDto { DossierId = 7 })))!);
        Assert.Equal(SearchQueryState.Completed, after.State);
        var results = (await InScope(sp => sp.GetRequiredService<SearchResultInterface>()
            .GetSearchResultsForSearchQuery(new GetSearchResultsForSearchQueryRequestDto { SearchQueryId = query.Id })))!;
        // Both sides are sorted, so hit order does not matter but duplicates do: a hit stored
        // twice would make the sequences differ in length.
        Assert.Equal(expected.Order(), results.Select(r => r.DossierDocumentId).Order());
    }

    [Fact]
    public async Task A_run_whose_search_finds_nothing_completes()
    {
        using var http = new HttpClient { BaseAddress = _elasticUrl };
        // A single non-matching document gives the search zero hits; the run must still end in
        // Completed.
        var id = Guid.NewGuid();
        (await http.PutAsJsonAsync($"default-documents-1/_doc/{id}?routing=7",
            new { id, documentId = Guid.NewGuid(), dossierId = 7, content = "een brief over iets anders" })).EnsureSuccessStatusCode();
        await InScope(sp => sp.GetRequiredService<SearchQueryInterface>().CreateSearchQuery(new CreateSearchQueryRequestDto
        {
            Query = "vergunning", DossierId = 7, UserId = Guid.NewGuid()
        }));
        var query = Assert.Single((await InScope(sp => sp.GetRequiredService<SearchQueryInterface>()
            .GetSearchQueriesForDossier(new GetSearchQueriesForDossierRequestDto { DossierId = 7 })))!);

        await InScope(async sp =>
        {
            await sp.GetRequiredService<ISearchQueryService>().ProcessSearchQueryInBatches(await sp.GetRequiredService<ISearchQueryRepository>().GetById(query.Id));
            return 0;
        });

        var after = Assert.Single((await InScope(sp => sp.GetRequiredService<SearchQueryInterface>()
            .GetSearchQueriesForDossier(new GetSearchQueriesForDossierRequestDto { DossierId = 7 })))!);
        Assert.Equal(SearchQueryState.Completed, after.State);
    }
}
