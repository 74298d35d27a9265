/*
 * Carries a message plus a cleaned list of validation errors. A single message becomes a one-item
 * list. A list of errors is trimmed, stripped of blanks and deduplicated before it also builds the
 * message.
 */
namespace Brateria.Core.Exceptions;

public class ValidationException : Exception
{
    public IReadOnlyCollection<string> Errors { get; }

    public ValidationException(string message)
        : base(message)
    {
        Errors = [message];
    }

    public ValidationException(IEnumerable<string> errors)
        : base(CreateMessage(errors))
    {
        Errors = CreateErrors(errors);
    }

    private static string[] CreateErrors(IEnumerable<string> errors)
    {
        return (errors ?? Enumerable.Empty<string>())
            .Where(error => !string.IsNullOrWhiteSpace(error))
            .Select(error => error.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }

    private static string CreateMessage(IEnumerable<string> errors)
    {
        var validationErrors = CreateErrors(errors);

        // Example: [" a ", "a", ""] cleans to ["a"], so the message is just "a". When nothing is
        // left, the generic text is used instead.
        return validationErrors.Length switch
        {
            0 => "Validation failed.",
            1 => validationErrors.First(),
            _ => string.Join(Environment.NewLine, validationErrors)
        };
    }
}
