/*
 * Button sizes; in EvviviaButton only Small adds a class (btn-sm).
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Styles;

public enum Size
{
    Small,
    Medium
}
