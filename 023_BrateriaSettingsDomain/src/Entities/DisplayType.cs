namespace Brateria.Settings.Domain.Entities;

/// <summary>
/// Values start at 1, so a default value of 0 matches none of these names.
/// </summary>
public enum DisplayType
{
    Primary = 1,
    Secondary = 2,
    Tertiary = 3,
    Success = 4,
    Warning = 5,
    Error = 6,
    Information = 7,

    // Names for the default statuses a new tenant gets; each shows in one of the colours above.
    New = Primary,
    InProgress = Warning,
    ObjectionDeadline = Tertiary,
    AppealDeadlline = Error,
    Concept = Secondary,
    Completed = Success
}
