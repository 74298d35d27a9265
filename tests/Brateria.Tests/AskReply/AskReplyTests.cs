/*
 * Builds the same service graph the API uses for AskReply, with the in-memory EF provider and
 * search disabled. Through the presentation interfaces it checks creating and listing queries per
 * dossier, state updates and the completion stamp, and a run that fails while search is off. It
 * also checks the JSON merge helper. The container is built in the constructor and disposed in
 * Dispose, and xUnit creates an instance per test, so each test has its own database name. Every
 * step goes through InScope and so gets a new scope and DbContext.
 */
using Elastic.Clients.Elasticsearch;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Application;
using Brateria.AskReply.Application.Extensions;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;
using Brateria.AskReply.Contracts.V1.SearchQuery.Request;
using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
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
/// AskReply as the API wires it (application, infrastructure, presentation), with its context on the
/// in-memory provider and search turned off.
/// </summary>
public sealed class AskReplyTests : IDisposable
{
    private readonly ServiceProvider _provider;

    public AskReplyTests()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        var databaseName = Guid.NewGuid().ToString();
        services.AddDbContext<AskReplyDbContext>(o => o.UseInMemoryDatabase(databaseName));
        // The Dossiers data access the subset actions work through, as the API registers it.
        services.AddDataAccessInMemoryDossiers(databaseName);
        services.AddClassesWithLifetimeAttribute(typeof(DossiersServiceCollectionExtensions).Assembly);
        services.AddScoped<ISearchQueryRepository, SearchQueryRepository>();
        services.AddScoped<ISearchResultRepository, SearchResultRepository>();
        // With EnableElastic false, the run test below expects a run to end in Failed.
        services.AddSingleton(new ElasticSearchSettings { EnableElastic = false });
        // Never called while search is off.
        services.AddSingleton(new ElasticsearchClient(new ElasticsearchClientSettings(new Uri("http://127.0.0.1:9"))));
        services.InstallAskReplyInfrastructure(new ConfigurationBuilder().Build());
        services.InstallAskReplyApplication(ApplicationAssemblyReference.Assembly);
        services.InstallAskReplyPresentation();
        _provider = services.BuildServiceProvider();
    }

    public void Dispose() => _provider.Dispose();

    private async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = _provider.CreateScope();
        return await work(scope.ServiceProvider);
    }

    /// <summary>
    /// Lists one dossier's queries in their own scope and materializes them with ToList before the
    /// scope ends; the null-forgiving operator relies on the listing not being null.
    /// </summary>
    private Task<List<GetSearchQueryResponseDto>> QueriesOf(int dossierId) => InScope(async sp =>
        (await sp.GetRequiredService<SearchQueryInterface>()
            .GetSearchQueriesForDossier(new GetSearchQueriesForDossierRequestDto { DossierId = dossierId }))!.ToList());

    /// <summary>
    /// Each question gets a new random user id, so no test depends on who asked.
    /// </summary>
    private Task<CreateSearchQueryResponseDto?> Ask(string query, int dossierId) => InScope(sp =>
        sp.GetRequiredService<SearchQueryInterface>().CreateSearchQuery(new CreateSearchQueryRequestDto
        {
            Query = query, DossierId = dossierId, UserId = Guid.NewGuid()
        }));

    [Fact]
    public async Task A_question_is_kept_scheduled_and_listed_for_its_own_dossier()
    {
        Assert.NotNull(await Ask("Welke besluiten gaan over de vergunning?", 7));
        // A query in another dossier is added so the listing of dossier 7 shows it filters by
        // dossier.
        Assert.NotNull(await Ask("Andere vraag", 8));

        var query = Assert.Single(await QueriesOf(7));
        // A new query starts Scheduled with no CompletedOn; the tuple checks text, state and stamp
        // in one assertion.
        Assert.Equal(("Welke besluiten gaan over de vergunning?", SearchQueryState.Scheduled, (DateTime?)null),
            (query.Query, query.State, query.CompletedOn));
    }

    [Fact]
    public async Task Completing_a_query_stamps_its_completion_which_a_later_state_keeps()
    {
        await Ask("vergunning", 7);
        var id = Assert.Single(await QueriesOf(7)).Id;

        // Sends one state change for the query in its own scope.
        Task Update(SearchQueryState state) => InScope(async sp => await sp.GetRequiredService<SearchQueryInterface>()
            .UpdateSearchQuery(new UpdateSearchQueryStateRequestDto { SearchQueryId = id, State = state }));

        await Update(SearchQueryState.Completed);
        var completed = Assert.Single(await QueriesOf(7));
        Assert.Equal(SearchQueryState.Completed, completed.State);
        Assert.NotNull(completed.CompletedOn);

        // Moving on to Throttled must leave CompletedOn at the value read after completion, which
        // the tuple compares.
        await Update(SearchQueryState.Throttled);
        var throttled = Assert.Single(await QueriesOf(7));
        Assert.Equal((SearchQueryState.Throttled, completed.CompletedOn), (throttled.State, throttled.CompletedOn));
    }

    [Fact]
    public async Task Running_a_query_while_search_is_off_marks_it_failed()
    {
        await Ask("vergunning", 7);
        var id = Assert.Single(await QueriesOf(7)).Id;

        await InScope(async sp =>
        {
            var searchQuery = await sp.GetRequiredService<ISearchQueryRepository>().GetById(id);
            // With search off the run is awaited without a catch, so it must record Failed rather
            // than throw.
            await sp.GetRequiredService<ISearchQueryService>().ProcessSearchQueryInBatches(searchQuery);
            return 0;
        });

        Assert.Equal(SearchQueryState.Failed, Assert.Single(await QueriesOf(7)).State);
    }

    [Fact]
    public void Merging_json_keeps_the_first_values_adds_new_keys_and_merges_nested_objects()
    {
        // The first side wins on conflicting keys, also inside nested objects: meta.x stays 1
        // while meta.y is added from the second. Arrays are not merged, so list keeps [1], and
        // extra is appended.
        var merged = JsonParser.MergeJsonPreferFirst(
            """{"subsetId":"a","meta":{"x":1},"list":[1]}""",
            """{"subsetId":"b","meta":{"x":2,"y":3},"list":[2],"extra":true}""");
        Assert.Equal("""{"subsetId":"a","meta":{"x":1,"y":3},"list":[1],"extra":true}""", merged);

        // Blank JSON on either side counts as nothing; a first side that is no object wins as is.
        Assert.Equal("""{"a":1}""", JsonParser.MergeJsonPreferFirst("  ", """{"a":1}"""));
        Assert.Equal("""{"a":1}""", JsonParser.MergeJsonPreferFirst("""{"a":1}""", null));
        Assert.Equal("[1]", JsonParser.MergeJsonPreferFirst("[1]", """{"a":1}"""));
    }
}
