using Brateria.Common.Crosscutting.ResultPattern;
using MediatR;

namespace Brateria.Common.Crosscutting.CQRS;

/// <summary>
/// A MediatR request that changes state and answers with a <see cref="Result{TValue}"/>.
/// </summary>
public interface ICommand<TResponse> : IRequest<Result<TResponse>>
{
}
