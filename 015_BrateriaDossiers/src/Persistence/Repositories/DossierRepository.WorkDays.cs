using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    /// <summary>
    /// Moves the date forward by the given number of work days, skipping Saturdays and Sundays.
    /// For example, Friday plus 1 work day is the Monday after.
    /// </summary>
    private static DateOnly AddWorkDays(DateOnly date, int workDays)
    {
        var result = date;
        var added = 0;
        while (added < workDays)
        {
            result = result.AddDays(1);
            if (result.DayOfWeek is not DayOfWeek.Saturday and not DayOfWeek.Sunday)
            {
                added++;
            }
        }

        return result;
    }
}
