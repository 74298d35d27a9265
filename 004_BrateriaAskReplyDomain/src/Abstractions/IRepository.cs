/*
 * Generic async contract for adding, updating and fetching by Guid id any Entity subtype.
 */
using Brateria.Common.Crosscutting.Primitives;

namespace Brateria.AskReply.Domain.Abstractions;

public interface IRepository<TEntity>
    where TEntity : Entity
{
    Task AddEntity(TEntity entity);
    Task UpdateEntity(TEntity entity);
    Task<TEntity> GetById(Guid id);
}
