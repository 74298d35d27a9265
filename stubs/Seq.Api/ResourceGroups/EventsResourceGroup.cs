// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Seq.Api.Model.Events;

namespace Seq.Api.ResourceGroups;

/// <summary>
/// Reads events through GET api/events, page by page (newest first), following afterId.
/// </summary>
public sealed class EventsResourceGroup
{
    private const int PageSize = 100;

    // Dates stay strings (EventEntity.Timestamp is a string); arrays and objects stay JArray/JObject.
    private static readonly JsonSerializerSettings SerializerSettings = new()
    {
        DateParseHandling = DateParseHandling.None,
    };

    private readonly HttpClient _httpClient;

    internal EventsResourceGroup(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Enumerates the events matching filter; count, when given, caps the number returned.
    /// </summary>
    public async IAsyncEnumerable<EventEntity> EnumerateAsync(
        string? filter = null,
        int? count = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var returned = 0;
        string? afterId = null;
        while (count == null || returned < count)
        {
            var pageSize = count == null ? PageSize : Math.Min(PageSize, count.Value - returned);
            var query = new List<string> { "count=" + pageSize };
            if (!string.IsNullOrEmpty(filter))
            {
                query.Add("filter=" + Uri.EscapeDataString(filter));
            }
            if (afterId != null)
            {
                query.Add("afterId=" + Uri.EscapeDataString(afterId));
            }

            using var response = await _httpClient.GetAsync("api/events?" + string.Join("&", query), cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                throw new SeqApiException(
                    $"The Seq request failed ({(int)response.StatusCode} {response.ReasonPhrase}): {body}",
                    response.StatusCode);
            }

            var page = JsonConvert.DeserializeObject<List<EventEntity>>(body, SerializerSettings) ?? [];
            foreach (var evt in page)
            {
                returned++;
                yield return evt;
            }

            if (page.Count < pageSize)
            {
                yield break;
            }
            afterId = page[^1].Id;
        }
    }
}
