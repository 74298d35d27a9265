namespace Brateria.Settings.Contracts.V1.Masterdata.Enums;

/// <summary>
/// Enum representing the type of display for a certain status, group, or type
/// </summary>
public enum DisplayType
{
    /// <summary>
    /// Numbering starts at 1, so an omitted displayType deserializes to 0, which names no member.
    /// JSON carries these numbers by default, so keep them stable.
    /// </summary>
    Primary = 1,           // Default display type for the card
    Secondary = 2,         // Secondary display type with a secondary background color
    Tertiary = 3,          // Tertiary display type with a tertiary background color
    Success = 4,           // Success display type with a success background color
    Warning = 5,           // Warning display type with a warning background color
    Error = 6,             // Error display type with an error background color
    Information = 7        // Information display type with an informational background color
}
