namespace Brateria.Common.Crosscutting.Primitives;

/// <summary>
/// Base of the domain entities, identified by a Guid.
/// </summary>
public abstract class Entity
{
    /// <summary>
    /// For materialization; the id is then set from the stored row.
    /// </summary>
    protected Entity()
    {
    }

    protected Entity(Guid id)
    {
        Id = id;
    }

    public Guid Id { get; private set; }
}
