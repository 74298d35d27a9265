using Brateria.Common.Crosscutting.ResultPattern;
using MediatR;

namespace Brateria.Common.Crosscutting.CQRS;

/// <summary>
/// Handles a <see cref="IQuery{TResponse}"/> through MediatR.
/// </summary>
public interface IQueryHandler<in TQuery, TResponse> : IRequestHandler<TQuery, Result<TResponse>>
    where TQuery : IQuery<TResponse>
{
}
