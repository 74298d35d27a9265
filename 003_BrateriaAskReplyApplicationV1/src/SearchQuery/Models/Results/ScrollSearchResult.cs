using Brateria.AskReply.Application.Abstractions;

namespace Brateria.AskReply.Application.V1.SearchQuery.Models.Results;

/// <summary>
///     Represents the scroll search result.
/// </summary>
/// <typeparam name="T">The type of result.</typeparam>
/// <param name="ScrollId">The scroll id.</param>
/// <param name="Documents">The documents.</param>
public sealed record ScrollSearchResult<T>(string ScrollId, IReadOnlyList<T> Documents) : IScrollSearchResult<T>
    where T : class;
