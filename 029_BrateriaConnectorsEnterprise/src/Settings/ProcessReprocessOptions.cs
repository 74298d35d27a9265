namespace Brateria.Connectors.Enterprise.Settings;

/// <summary>
/// Bound from the "Enterprise:ProcessReprocessing" section. BaseUrl is the address of the external
/// process service; the routes of EnterpriseRouteConstants are resolved against it.
/// </summary>
public class ProcessReprocessOptions
{
    public string? BaseUrl { get; set; }
}
