using System.Globalization;

namespace Brateria.DossierManager.Portal.Extensions;

/// <summary>
/// Date formats of the dossier pages: dates as the tables show them (dd-MM-yyyy) and the
/// yyyy-MM-dd form a date input takes.
/// </summary>
public static class DateDisplayExtensions
{
    public static string ToDisplayDateString(this DateTime date) =>
        date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

    public static string ToDisplayDateString(this DateOnly date) =>
        date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

    public static string ToSortableDateString(this DateTime date) =>
        date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
