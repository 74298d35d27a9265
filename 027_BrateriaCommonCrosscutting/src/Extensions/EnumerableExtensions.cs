namespace Brateria.Common.Crosscutting.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// Projects each element with an asynchronous selector, one element at a time and in source
    /// order (each call is awaited before the next starts, so selectors sharing a DbContext are
    /// safe). The results are collected before returning.
    /// </summary>
    public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(
        this IEnumerable<TSource> source,
        Func<TSource, ValueTask<TResult>> selector)
    {
        var results = new List<TResult>();
        foreach (var item in source)
        {
            results.Add(await selector(item));
        }

        return results;
    }
}
