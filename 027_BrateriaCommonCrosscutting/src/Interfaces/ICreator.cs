namespace Brateria.Common.Crosscutting.Interfaces;

/// <summary>
/// Creates a <typeparamref name="TOutput"/> from a <typeparamref name="TSource"/>: the mapping
/// between entities, contracts and view models.
/// </summary>
public interface ICreator<TSource, TOutput>
{
    ValueTask<TOutput> CreateAsync(TSource source);
}
