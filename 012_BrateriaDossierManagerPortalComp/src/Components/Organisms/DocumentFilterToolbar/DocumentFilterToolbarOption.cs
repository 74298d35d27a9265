/*
 * Immutable option for one filter checkbox: the Value sent on toggle, the shown Label, an optional
 * BadgeColour, and IsSelected.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.DocumentFilterToolbar;

public sealed record DocumentFilterToolbarOption
{
    public required string Value { get; init; }

    public required string Label { get; init; }
    public string? BadgeColour { get; init; }

    public bool IsSelected { get; init; }
}
