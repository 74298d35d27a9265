using Brateria.Common.Crosscutting.ResultPattern;
using MediatR;

namespace Brateria.Common.Crosscutting.CQRS;

/// <summary>
/// Handles a <see cref="ICommand{TResponse}"/> through MediatR.
/// </summary>
public interface ICommandHandler<in TCommand, TResponse> : IRequestHandler<TCommand, Result<TResponse>>
    where TCommand : ICommand<TResponse>
{
}
