namespace Brateria.AskReply.Application.Abstractions;

/// <summary>
///     Represents the result of a scroll search operation.
/// </summary>
/// <typeparam name="T">The type of documents in the search result.</typeparam>
public interface IScrollSearchResult<T> where T : class
{
    /// <summary>
    ///     Gets the documents found in the search.
    /// </summary>
    public IReadOnlyList<T> Documents { get; }

    /// <summary>
    ///     Gets the scroll id that asks for the next page.
    /// </summary>
    public string ScrollId { get; }
}
