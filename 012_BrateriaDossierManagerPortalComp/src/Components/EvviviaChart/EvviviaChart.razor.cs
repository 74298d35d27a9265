/*
 * Renders a Telerik chart from generic data by building the render tree in code. BuildRenderTree
 * emits the title, subtitle, legend and both axes, and hands the series list to RenderSeriesItems.
 * RenderSeriesItems emits one ChartSeries per entry in SeriesConfigurations, and
 * RenderSeriesContent adds each series' stacking and tooltip. Every series shares the same Data,
 * ChartType and CategoryField, so only the name, field, colour and stack group differ between
 * series.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaChart;

public class EvviviaChart<TItem> : ComponentBase
{
    /// <summary>
    /// Only these series types get stacking. RenderSeriesContent skips the stack element for any
    /// other ChartType, even when IsStack is true.
    /// </summary>
    private static readonly ChartSeriesType[] _stackedTypes =
    [
        ChartSeriesType.Bar, ChartSeriesType.Column, ChartSeriesType.Area
    ];

    [Parameter] public IEnumerable<TItem>? Data { get; set; }
    [Parameter] public List<ChartConfiguration> SeriesConfigurations { get; set; } = [];
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string Description { get; set; } = "";
    /// <summary>
    /// Item1 is the property name passed to every series as its category field. Item2 is that
    /// property's type and is checked only to decide whether the category labels get DateFormat.
    /// </summary>
    [Parameter, EditorRequired] public (string, Type) CategoryField { get; set; }
    [Parameter] public string Width { get; set; } = "";
    [Parameter] public string Height { get; set; } = "";
    [Parameter] public bool IsStack { get; set; } = true;
    /// <summary>
    /// Applied to the category axis labels only when CategoryField.Item2 is exactly
    /// typeof(DateTime), so a DateTime? category type takes the unformatted branch.
    /// </summary>
    [Parameter] public string DateFormat { get; set; } = "{0:dd/ MM/yyyy}";
    [Parameter] public ChartSeriesType ChartType { get; set; } = ChartSeriesType.Column;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants so Blazor's diff can match frames across renders.
        // Each RenderFragment below numbers its own frames.
        builder.OpenComponent<TelerikChart>(0);
        builder.AddComponentParameter(1, "Width", Width);
        builder.AddComponentParameter(2, "Height", Height);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartTitle>(4);
            chart.AddComponentParameter(5, "Text", Title);
            chart.CloseComponent();

            chart.OpenComponent<ChartSubtitle>(6);
            chart.AddComponentParameter(7, "Text", Description);
            chart.CloseComponent();

            chart.OpenComponent<ChartSeriesItems>(8);
            chart.AddAttribute(9, "ChildContent", (RenderFragment)RenderSeriesItems);
            chart.CloseComponent();

            chart.OpenComponent<ChartLegend>(10);
            chart.AddComponentParameter(11, "Position", (ChartLegendPosition?)ChartLegendPosition.Bottom);
            chart.CloseComponent();

            chart.OpenComponent<ChartValueAxes>(12);
            chart.AddAttribute(13, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartValueAxis>(14);
                axes.AddAttribute(15, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartValueAxisMajorGridLines>(16);
                    axis.AddComponentParameter(17, "Visible", (bool?)true);
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();

            chart.OpenComponent<ChartCategoryAxes>(18);
            chart.AddAttribute(19, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartCategoryAxis>(20);
                axes.AddAttribute(21, "ChildContent", (RenderFragment)(axis =>
                {
                    // Both branches emit a labels element, with different sequence numbers so the
                    // diff can tell them apart. Only the DateTime branch sets Format; other
                    // category types keep Telerik's default label text.
                    if (CategoryField.Item2 == typeof(DateTime))
                    {
                        axis.OpenComponent<ChartCategoryAxisLabels>(22);
                        axis.AddComponentParameter(23, "Format", DateFormat);
                        axis.CloseComponent();
                    }
                    else
                    {
                        axis.OpenComponent<ChartCategoryAxisLabels>(24);
                        axis.CloseComponent();
                    }

                    axis.OpenComponent<ChartCategoryAxisMajorGridLines>(25);
                    axis.AddComponentParameter(26, "Visible", (bool?)true);
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs as the ChildContent of ChartSeriesItems and emits series in list order. An empty
    /// SeriesConfigurations gives a chart with axes and legend but no series.
    /// </summary>
    private void RenderSeriesItems(RenderTreeBuilder builder)
    {
        foreach (var series in SeriesConfigurations)
        {
            builder.OpenComponent<ChartSeries>(0);
            builder.AddComponentParameter(1, "Type", (ChartSeriesType?)ChartType);
            builder.AddComponentParameter(2, "Name", series.Name);
            builder.AddComponentParameter(3, "Field", series.Field);
            // Each item is cast to object?, so every series receives the same sequence whatever
            // TItem is. A null Data is passed on as null.
            builder.AddComponentParameter(4, "Data", Data?.Select(item => (object?)item));
            builder.AddComponentParameter(5, "CategoryField", CategoryField.Item1);
            builder.AddComponentParameter(6, "Color", series.Color);
            // The loop variable is captured per iteration, so each series' stack and tooltip use
            // that series' own configuration.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => RenderSeriesContent(content, series)));
            builder.CloseComponent();
        }
    }

    private void RenderSeriesContent(RenderTreeBuilder builder, ChartConfiguration series)
    {
        // Stacking needs both IsStack and a stackable ChartType. For example, a Line chart with
        // IsStack true renders no stack element.
        if (IsStack && _stackedTypes.Contains(ChartType))
        {
            // Series with equal StackName values stack on each other. An empty string is not null,
            // so it still forms a shared group.
            if (series.StackName != null)
            {
                builder.OpenComponent<ChartSeriesStack>(0);
                builder.AddComponentParameter(1, "Enabled", (bool?)true);
                builder.AddComponentParameter(2, "Group", series.StackName);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ChartSeriesStack>(3);
                builder.AddComponentParameter(4, "Enabled", (bool?)true);
                // A null StackName gets a fresh GUID group, so that series stacks alone. The GUID
                // is new on every render.
                builder.AddComponentParameter(5, "Group", Guid.NewGuid().ToString());
                builder.CloseComponent();
            }
        }

        builder.OpenComponent<ChartSeriesTooltip>(6);
        builder.AddComponentParameter(7, "Visible", (bool?)true);
        // The tooltip reads as the series name, a colon and Telerik's formatted point value, e.g.
        // "Sales: 120".
        builder.AddAttribute(8, "Template", (RenderFragment<ChartSeriesTooltipTemplateContext>)(context => tooltip =>
        {
            tooltip.AddContent(0, series.Name);
            tooltip.AddContent(1, ": ");
            tooltip.AddContent(2, context.FormattedValue);
        }));
        builder.CloseComponent();
    }
}
