// Stand-in for Telerik UI for Blazor: replacement of the members the portal calls; not the vendor's code.
namespace Telerik.Blazor;

/// <summary>How a chart series is drawn.</summary>
public enum ChartSeriesType
{
    Area,
    Bar,
    Column,
    Line
}

/// <summary>Where the chart legend is placed.</summary>
public enum ChartLegendPosition
{
    Top,
    Bottom,
    Left,
    Right
}

/// <summary>How many buttons of a button group can be selected at once.</summary>
public enum ButtonGroupSelectionMode
{
    None,
    Single,
    Multiple
}
