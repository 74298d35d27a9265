/*
 * Declares a factory contract that picks an IMessageHandler<T> for a given message.
 */
namespace Brateria.Core.Abstractions;

public interface IMessageHandlerFactory<T>
{
  IMessageHandler<T> Resolve(T message);
}
