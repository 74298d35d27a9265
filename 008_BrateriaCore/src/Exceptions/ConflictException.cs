/*
 * Signals a conflict and passes only a message to the base Exception.
 */
namespace Brateria.Core.Exceptions;

public class ConflictException : Exception
{
    public ConflictException(string message) : base(message) { }
}
