using Brateria.Common.Crosscutting.ResultPattern;
using MediatR;

namespace Brateria.Common.Crosscutting.CQRS;

/// <summary>
/// A MediatR request that reads state and answers with a <see cref="Result{TValue}"/>.
/// </summary>
public interface IQuery<TResponse> : IRequest<Result<TResponse>>
{
}
