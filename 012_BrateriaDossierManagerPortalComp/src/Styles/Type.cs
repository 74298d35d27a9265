using Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Styles;

/// <summary>
/// How a button is filled. The value is the Telerik fill mode EvviviaDropDownButton passes on;
/// members without one read "Default".
/// </summary>
public enum Type
{
    [Value("solid")] Solid,
    [Value("flat")] Flat,
    [Value("outline")] Outline,
    [Value("link")] Text,
    Icon,
    Light,
    Secondary,
    Risky
}
