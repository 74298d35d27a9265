/*
 * Signals a disallowed state change and passes only a message to the base Exception.
 */
namespace Brateria.Core.Exceptions;

public class IllegalStateTransitionException : Exception
{
    public IllegalStateTransitionException(string message) : base(message) { }
}
