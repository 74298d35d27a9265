namespace Brateria.DossierManager.Portal.ComponentLibrary.Styles;

/// <summary>
/// Corner rounding of a button; Default keeps the theme's own.
/// </summary>
public enum Radius
{
    Default,
    None,
    Normal,
    Rounded,
    Round,
    Pill
}
