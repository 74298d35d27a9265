using System.Globalization;

namespace Brateria.Common.Crosscutting.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Fills the numbered placeholders ({0}, {1}, …) of a composite format string with the given
    /// values, formatted with the invariant culture so routes and messages do not change with the
    /// server's culture.
    /// </summary>
    public static string FormatWith(this string format, params object?[] args)
        => string.Format(CultureInfo.InvariantCulture, format, args);
}
