using Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Styles;

/// <summary>
/// Button colour; the value is the Bootstrap colour name the button's classes are built from
/// (btn-primary, btn-outline-primary, text-primary).
/// </summary>
public enum Colour
{
    [Value("primary")] Primary,
    [Value("secondary")] Secondary,
    [Value("success")] Success,
    [Value("danger")] Danger,
    [Value("info")] Info,
    [Value("light")] Light,
    [Value("kopen")] Kopen,
    [Value("primary-button")] PrimaryButtonColour
}
