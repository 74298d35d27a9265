/*
 * Exercises the subset routes against the dossier and uploads that DocumentApiHost provides. The
 * first test applies every change to one subset, reads the results before deleting it, and asserts
 * everything at the end. The second test checks that refused creates and renames leave the subset
 * list and name unchanged. CreateAsync returns the new subset's Guid, and DocumentIds is internal
 * so that other tests can read document ids from a page result.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Brateria.Tests.Api.Documents;

namespace Brateria.Tests.Api.Subsets;

/// <summary>
/// Job M through the API behind its licence check, on documents uploaded over the API: a subset made
/// from the portal's create command, renamed, commented, tagged, given a status, filled, emptied and
/// deleted; then the nameless create and rename the API refuses.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class SubsetApiTests(DocumentApiHost host) : IClassFixture<DocumentApiHost>
{
    private const string Subsets = "api/dossiers/v1/subset";

    [Fact]
    public async Task A_subset_is_created_renamed_commented_tagged_given_a_status_filled_emptied_and_deleted()
    {
        var first = await host.UploadAsync("deel-1.txt", Encoding.UTF8.GetBytes("deel 1"));
        var second = await host.UploadAsync("deel-2.txt", Encoding.UTF8.GetBytes("deel 2"));
        var statuses = await host.SendAsync(HttpMethod.Get, "api/settings/v1/masterdata/subsetuserstatus");
        // The last status in the master data list is used, so the check below compares against a
        // key that exists.
        var status = statuses.EnumerateArray().Last().GetProperty("key").GetGuid();

        var subsetId = await CreateAsync("Deelbesluit " + Guid.NewGuid().ToString("N")[..6]);
        // The new name reuses six characters of the subset id, so it stays unique across runs.
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/Name", new { subset = new { subsetId, subsetName = "Deelbesluit hernoemd " + subsetId.ToString("N")[..6] } });
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/Comment", new { subset = new { subsetId, comment = "Eerste tranche" } });
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/Tags", new { subset = new { subsetId, tags = new[] { "Openbaar" } } });
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/UserStatus", new { subset = new { subsetId, userStatusKey = status } });
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/AddDocuments", new { subset = new { subsetId, documentIds = new[] { first, second } } });
        // Adding both documents and removing the second leaves only the first, which the members
        // check expects.
        await host.SendAsync(HttpMethod.Patch, $"{Subsets}/RemoveDocuments", new { subset = new { subsetId, documentIds = new[] { second } } });

        var subset = await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetById?subsetId={subsetId}");
        var tags = await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetUsedTagsByDossierId?dossierId={host.DossierId}");
        var members = await host.SendAsync(HttpMethod.Get, $"api/dossiers/v1/document/GetBySubsetId?dossierId={host.DossierId}&subsetId={subsetId}&page=0&pageSize=10");

        // The delete body carries the id under a property named subset inside subset.
        await host.SendAsync(HttpMethod.Delete, $"{Subsets}/Delete", new { subset = new { subset = subsetId } });
        // All reads of the subset happened before the delete, so the asserts below see it as it
        // was, while this list is read after the delete.
        var left = await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetByDossierId?dossierId={host.DossierId}");

        Assert.StartsWith("Deelbesluit hernoemd", subset.GetProperty("subsetName").GetString());
        Assert.Equal("Eerste tranche", subset.GetProperty("comment").GetString());
        Assert.Equal(status, subset.GetProperty("userStatusKey").GetGuid());
        Assert.Contains("Openbaar", tags.GetProperty("tags").EnumerateArray().Select(t => t.GetString()));
        Assert.Equal([first], DocumentIds(members));
        Assert.DoesNotContain(left.EnumerateArray(), s => s.GetProperty("id").GetGuid() == subsetId);
    }

    [Fact]
    public async Task A_subset_without_a_name_or_with_an_empty_one_is_refused_and_a_rename_to_none_too()
    {
        var subsetId = await CreateAsync("Bijlagen " + Guid.NewGuid().ToString("N")[..6]);
        // This is the subset count before the refused calls; it must be the same afterwards.
        var before = (await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetByDossierId?dossierId={host.DossierId}")).GetArrayLength();

        using var empty = await host.SendRawAsync(HttpMethod.Post, Subsets, new { subset = new { dossierId = host.DossierId, subsetName = "" } });
        // With subsetName left out entirely, the response text is expected to name the SubsetName
        // field.
        using var none = await host.SendRawAsync(HttpMethod.Post, Subsets, new { subset = new { dossierId = host.DossierId } });
        using var renamed = await host.SendRawAsync(HttpMethod.Patch, $"{Subsets}/Name", new { subset = new { subsetId, subsetName = "" } });

        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Contains("SubsetName", await none.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, renamed.StatusCode);
        Assert.Equal(before, (await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetByDossierId?dossierId={host.DossierId}")).GetArrayLength());
        Assert.StartsWith("Bijlagen", (await host.SendAsync(HttpMethod.Get, $"{Subsets}/GetById?subsetId={subsetId}")).GetProperty("subsetName").GetString());
    }

    private async Task<Guid> CreateAsync(string name) =>
        (await host.SendAsync(HttpMethod.Post, Subsets, new { subset = new { dossierId = host.DossierId, subsetName = name } })).GetProperty("subsetId").GetGuid();

    internal static IEnumerable<Guid> DocumentIds(JsonElement page)
    {
        // This accepts either a bare array or an object whose first array-valued property holds
        // the page's items, so it works with both response shapes.
        var list = page.ValueKind == JsonValueKind.Array ? page : page.EnumerateObject().First(p => p.Value.ValueKind == JsonValueKind.Array).Value;
        return list.EnumerateArray().Select(d => d.GetProperty("documentId").GetGuid());
    }
}
