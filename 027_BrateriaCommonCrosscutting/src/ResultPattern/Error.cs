namespace Brateria.Common.Crosscutting.ResultPattern;

/// <summary>
/// Why an operation failed: a short code (for example "Workflow.NameRequired") and a readable
/// description.
/// </summary>
public sealed class Error
{
    /// <summary>
    /// The error a successful result carries.
    /// </summary>
    internal static readonly Error None = new(string.Empty, string.Empty);

    private Error(string code, string description)
    {
        Code = code;
        Description = description;
    }

    public string Code { get; }

    public string Description { get; }

    public static Error Failure(string code, string description) => new(code, description);
}
