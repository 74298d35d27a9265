namespace Brateria.Common.Crosscutting.Exceptions;

/// <summary>
/// Thrown when a value that must be present is null; the message names the missing property (or
/// describes what is missing).
/// </summary>
public class RequiredPropertyIsNullException : Exception
{
    public RequiredPropertyIsNullException(string propertyName)
        : base($"Required property is null: {propertyName}")
    {
    }
}
