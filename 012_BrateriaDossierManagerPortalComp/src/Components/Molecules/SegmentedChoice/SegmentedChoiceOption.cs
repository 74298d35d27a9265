namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.SegmentedChoice;

/// <summary>
/// Represents a single selectable option rendered inside a <see cref="SegmentedChoice"/>.
/// </summary>
public sealed class SegmentedChoiceOption
{
    /// <summary>
    /// Gets or sets the value reported to the consumer when the option is selected.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the user-facing label rendered inside the button.
    /// </summary>
    public string Label { get; set; } = string.Empty;
}
