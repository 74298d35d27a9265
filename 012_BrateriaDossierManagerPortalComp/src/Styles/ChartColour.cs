using Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Styles;

/// <summary>
/// Series colours of the charts, read with GetHexValue.
/// </summary>
public enum ChartColour
{
    [HexValue("#0d6efd")] ECM_Primary,
    [HexValue("#6c757d")] ECM_Secondary,
    [HexValue("#198754")] ECM_Succes,
    [HexValue("#ffc107")] ECM_Processing,
    [HexValue("#dc3545")] ECM_Error
}
