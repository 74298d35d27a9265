/*
 * Describes one chart series: its legend name, the data field it plots, an optional stack group
 * and a colour.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaChart;

public record ChartConfiguration
{
    public string Name { get; set; }
    public string Field { get; set; }
    public string ShowableField { get; set; }
    public string StackName { get; set; }
    public string Color { get; set; }
}
