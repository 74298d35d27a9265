/*
 * Declares a handler contract with a synchronous Feed taking a T and an asynchronous
 * HandlePublish.
 */
namespace Brateria.Core.Abstractions;

public interface IMessageHandler<T>
{
  public Task HandlePublish();

  public void Feed(T notification);
}
