/*
 * Declares a contract for notifications identified by a settable Guid Id.
 */
namespace Brateria.Core.Abstractions;

public interface IPendingNotification
{
  public Guid Id { get; set; }
}
