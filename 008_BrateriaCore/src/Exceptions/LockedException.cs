/*
 * Signals that something is locked and passes only a message to the base Exception.
 */
namespace Brateria.Core.Exceptions;

public class LockedException : Exception
{
    public LockedException(string message) : base(message) { }
}
