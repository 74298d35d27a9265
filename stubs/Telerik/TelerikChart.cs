// Stand-in for Telerik UI for Blazor's TelerikChart and its configuration children (title,
// series, stack, tooltip, legend, axes): the children hand their settings to the chart, which
// draws the series as a plain SVG; not the vendor's code.
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// In this stub the chart is drawn on the server as one plain SVG, built again after every change,
/// with no animation, hover highlighting or series events. Telerik's TelerikChart renders through
/// its client-side chart library instead.
/// </summary>
public class TelerikChart : ComponentBase
{
    private ChartView? _view;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }

    internal string? Title { get; set; }
    internal string? Subtitle { get; set; }
    internal ChartLegendPosition LegendPosition { get; set; } = ChartLegendPosition.Bottom;
    internal bool LegendVisible { get; set; } = true;
    internal bool ValueGridLines { get; set; } = true;
    internal bool CategoryGridLines { get; set; }
    internal string? CategoryLabelFormat { get; set; }
    internal List<ChartSeries> Series { get; } = [];

    internal void Attach(ChartView view) => _view = view;

    /// <summary>A child changed a setting: draw again.</summary>
    internal void Changed() => _view?.Refresh();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-chart");
        builder.AddAttribute(2, "style", $"width:{(string.IsNullOrEmpty(Width) ? "100%" : Width)};" +
                                         (string.IsNullOrEmpty(Height) ? "" : $"height:{Height};"));
        builder.OpenComponent<CascadingValue<TelerikChart>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.OpenComponent<ChartView>(7);
        builder.AddComponentParameter(8, "Chart", this);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>Base of the configuration children: they render no markup of their own.</summary>
public abstract class ChartOptionBase : ComponentBase
{
    [CascadingParameter] public TelerikChart? Chart { get; set; }

    protected override void OnParametersSet()
    {
        if (Chart == null) return;
        Apply(Chart);
        Chart.Changed();
    }

    private protected virtual void Apply(TelerikChart chart) { }
}

/// <summary>Base of the configuration children that only hold other children.</summary>
public abstract class ChartContainerBase : ChartOptionBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class ChartTitle : ChartOptionBase
{
    [Parameter] public string? Text { get; set; }

    private protected override void Apply(TelerikChart chart) => chart.Title = Text;
}

public class ChartSubtitle : ChartOptionBase
{
    [Parameter] public string? Text { get; set; }

    private protected override void Apply(TelerikChart chart) => chart.Subtitle = Text;
}

public class ChartLegend : ChartOptionBase
{
    [Parameter] public ChartLegendPosition? Position { get; set; }
    [Parameter] public bool? Visible { get; set; }

    private protected override void Apply(TelerikChart chart)
    {
        chart.LegendPosition = Position ?? ChartLegendPosition.Bottom;
        chart.LegendVisible = Visible ?? true;
    }
}

public class ChartSeriesItems : ChartContainerBase { }
public class ChartValueAxes : ChartContainerBase { }
public class ChartValueAxis : ChartContainerBase { }
public class ChartCategoryAxes : ChartContainerBase { }
public class ChartCategoryAxis : ChartContainerBase { }

public class ChartValueAxisMajorGridLines : ChartOptionBase
{
    [Parameter] public bool? Visible { get; set; }

    private protected override void Apply(TelerikChart chart) => chart.ValueGridLines = Visible ?? true;
}

public class ChartCategoryAxisMajorGridLines : ChartOptionBase
{
    [Parameter] public bool? Visible { get; set; }

    private protected override void Apply(TelerikChart chart) => chart.CategoryGridLines = Visible ?? true;
}

/// <summary>Format is a composite format whose {0} gets the category value.</summary>
public class ChartCategoryAxisLabels : ChartOptionBase
{
    [Parameter] public string? Format { get; set; }

    private protected override void Apply(TelerikChart chart) => chart.CategoryLabelFormat = Format;
}

/// <summary>
/// One series: Field names the value property and CategoryField the category property of each
/// item of Data.
/// </summary>
public class ChartSeries : ChartOptionBase, IDisposable
{
    [Parameter] public ChartSeriesType? Type { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? CategoryField { get; set; }
    [Parameter] public IEnumerable<object>? Data { get; set; }
    [Parameter] public string? Color { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal bool StackEnabled { get; set; }
    internal string? StackGroup { get; set; }
    internal bool TooltipVisible { get; set; }
    internal RenderFragment<ChartSeriesTooltipTemplateContext>? TooltipTemplate { get; set; }

    protected override void OnInitialized()
    {
        if (Chart != null && !Chart.Series.Contains(this)) Chart.Series.Add(this);
    }

    internal void Changed() => Chart?.Changed();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ChartSeries>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    public void Dispose()
    {
        if (Chart != null && Chart.Series.Remove(this)) Chart.Changed();
    }
}

/// <summary>Series with the same Group are stacked on each other.</summary>
public class ChartSeriesStack : ComponentBase
{
    [CascadingParameter] public ChartSeries? Series { get; set; }

    [Parameter] public bool? Enabled { get; set; }
    [Parameter] public string? Group { get; set; }

    protected override void OnParametersSet()
    {
        if (Series == null) return;
        Series.StackEnabled = Enabled ?? true;
        Series.StackGroup = Group;
        Series.Changed();
    }
}

public class ChartSeriesTooltip : ComponentBase
{
    [CascadingParameter] public ChartSeries? Series { get; set; }

    [Parameter] public bool? Visible { get; set; }
    [Parameter] public RenderFragment<ChartSeriesTooltipTemplateContext>? Template { get; set; }

    protected override void OnParametersSet()
    {
        if (Series == null) return;
        Series.TooltipVisible = Visible ?? true;
        Series.TooltipTemplate = Template;
        Series.Changed();
    }
}

public class ChartSeriesTooltipTemplateContext
{
    public object? DataItem { get; set; }
    public object? Category { get; set; }
    public object? Value { get; set; }
    public string? FormattedValue { get; set; }
}

/// <summary>Draws the chart from what its children handed over.</summary>
internal sealed class ChartView : ComponentBase, IDisposable
{
    private const double W = 800, H = 400;
    private static readonly string[] Palette =
        ["#ff6358", "#ffd246", "#78d237", "#28b4c8", "#2d73f5", "#aa46be", "#8a8a8a", "#e38d13"];

    private bool _disposed;

    [Parameter] public TelerikChart Chart { get; set; } = null!;

    protected override void OnInitialized() => Chart.Attach(this);

    internal void Refresh()
    {
        if (!_disposed) StateHasChanged();
    }

    private static object? Read(object? item, string? field)
    {
        if (item == null || string.IsNullOrEmpty(field)) return null;
        return item.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
    }

    private static double ToDouble(object? value)
    {
        if (value == null) return 0;
        try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
        catch (Exception e) when (e is FormatException or InvalidCastException) { return 0; }
    }

    private static double NiceStep(double range)
    {
        if (range <= 0) return 1;
        var raw = range / 5;
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var fraction = raw / magnitude;
        var nice = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10;
        return nice * magnitude;
    }

    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    private sealed record Point(int Category, object? Item, object? Raw, double Value);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var chart = Chart;
        var series = chart.Series.ToList();

        // Categories in order of first appearance over all series.
        var categories = new List<object?>();
        var categoryKeys = new Dictionary<string, int>();
        var points = new List<List<Point>>();
        foreach (var s in series)
        {
            var list = new List<Point>();
            foreach (var item in s.Data ?? [])
            {
                var category = Read(item, s.CategoryField);
                var key = Convert.ToString(category, CultureInfo.InvariantCulture) ?? "";
                if (!categoryKeys.TryGetValue(key, out var index))
                {
                    index = categories.Count;
                    categoryKeys[key] = index;
                    categories.Add(category);
                }
                var raw = Read(item, s.Field);
                list.Add(new Point(index, item, raw, ToDouble(raw)));
            }
            points.Add(list);
        }

        var horizontal = series.Count > 0 && (series[0].Type ?? ChartSeriesType.Column) == ChartSeriesType.Bar;
        var n = Math.Max(categories.Count, 1);

        // Stack groups: a stacked series joins the group of its Group name, any other series
        // stands alone. Bars/columns of one category are placed side by side per group.
        string GroupKey(int i) => series[i].StackEnabled ? "g:" + series[i].StackGroup : "s:" + i;
        var barGroups = Enumerable.Range(0, series.Count)
            .Where(i => (series[i].Type ?? ChartSeriesType.Column) is ChartSeriesType.Bar or ChartSeriesType.Column)
            .Select(GroupKey).Distinct().ToList();

        // Lower and upper value of every point after stacking.
        var lower = new List<double[]>();
        var upper = new List<double[]>();
        var running = new Dictionary<string, double[]>();
        double min = 0, max = 0;
        for (var i = 0; i < series.Count; i++)
        {
            var lo = new double[n];
            var hi = new double[n];
            var key = GroupKey(i);
            if (!running.TryGetValue(key, out var sums)) running[key] = sums = new double[n];
            var values = new double[n];
            foreach (var p in points[i]) values[p.Category] += p.Value;
            for (var c = 0; c < n; c++)
            {
                lo[c] = sums[c];
                hi[c] = sums[c] + values[c];
                sums[c] = hi[c];
                min = Math.Min(min, Math.Min(lo[c], hi[c]));
                max = Math.Max(max, Math.Max(lo[c], hi[c]));
            }
            lower.Add(lo);
            upper.Add(hi);
        }
        var step = NiceStep(max - min);
        var axisMin = Math.Floor(min / step) * step;
        var axisMax = Math.Max(Math.Ceiling(max / step) * step, axisMin + step);

        double left = horizontal ? 140 : 60, right = 20, top = 15, bottom = horizontal ? 35 : 70;
        double plotW = W - left - right, plotH = H - top - bottom;
        double band = (horizontal ? plotH : plotW) / n;
        // Position of a value along the value axis, in SVG units.
        double ValuePos(double v) => horizontal
            ? left + (v - axisMin) / (axisMax - axisMin) * plotW
            : top + plotH - (v - axisMin) / (axisMax - axisMin) * plotH;
        double CategoryCenter(int c) => (horizontal ? top : left) + band * (c + 0.5);

        string CategoryText(object? category) => chart.CategoryLabelFormat != null
            ? string.Format(CultureInfo.CurrentCulture, chart.CategoryLabelFormat, category)
            : Convert.ToString(category, CultureInfo.CurrentCulture) ?? "";

        builder.OpenRegion(0);
        if (!string.IsNullOrEmpty(chart.Title))
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "k-chart-title");
            builder.AddAttribute(3, "style", "text-align:center;font-weight:bold");
            builder.AddContent(4, chart.Title);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(chart.Subtitle))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "k-chart-subtitle");
            builder.AddAttribute(7, "style", "text-align:center");
            builder.AddContent(8, chart.Subtitle);
            builder.CloseElement();
        }
        if (chart.LegendVisible && chart.LegendPosition == ChartLegendPosition.Top) Legend(builder, series);
        builder.CloseRegion();

        builder.OpenElement(10, "svg");
        builder.AddAttribute(11, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(12, "viewBox", $"0 0 {F(W)} {F(H)}");
        builder.AddAttribute(13, "role", "img");
        builder.AddAttribute(14, "style", "width:100%;height:auto;display:block");

        // Value axis ticks, labels and grid lines.
        for (var v = axisMin; v <= axisMax + step / 2; v += step)
        {
            var pos = ValuePos(v);
            if (chart.ValueGridLines)
            {
                builder.OpenElement(15, "line");
                builder.AddAttribute(16, "x1", F(horizontal ? pos : left));
                builder.AddAttribute(17, "x2", F(horizontal ? pos : left + plotW));
                builder.AddAttribute(18, "y1", F(horizontal ? top : pos));
                builder.AddAttribute(19, "y2", F(horizontal ? top + plotH : pos));
                builder.AddAttribute(20, "stroke", "#e0e0e0");
                builder.CloseElement();
            }
            builder.OpenElement(21, "text");
            builder.AddAttribute(22, "x", F(horizontal ? pos : left - 6));
            builder.AddAttribute(23, "y", F(horizontal ? top + plotH + 18 : pos + 4));
            builder.AddAttribute(24, "text-anchor", horizontal ? "middle" : "end");
            builder.AddAttribute(25, "font-size", "11");
            builder.AddContent(26, v.ToString("G", CultureInfo.CurrentCulture));
            builder.CloseElement();
        }

        // Category labels and grid lines.
        for (var c = 0; c < categories.Count; c++)
        {
            var center = CategoryCenter(c);
            if (chart.CategoryGridLines)
            {
                var edge = center - band / 2;
                builder.OpenElement(27, "line");
                builder.AddAttribute(28, "x1", F(horizontal ? left : edge));
                builder.AddAttribute(29, "x2", F(horizontal ? left + plotW : edge));
                builder.AddAttribute(30, "y1", F(horizontal ? edge : top));
                builder.AddAttribute(31, "y2", F(horizontal ? edge : top + plotH));
                builder.AddAttribute(32, "stroke", "#f0f0f0");
                builder.CloseElement();
            }
            builder.OpenElement(33, "text");
            builder.AddAttribute(34, "font-size", "11");
            if (horizontal)
            {
                builder.AddAttribute(35, "x", F(left - 6));
                builder.AddAttribute(36, "y", F(center + 4));
                builder.AddAttribute(37, "text-anchor", "end");
            }
            else
            {
                var y = top + plotH + 14;
                builder.AddAttribute(38, "x", F(center));
                builder.AddAttribute(39, "y", F(y));
                builder.AddAttribute(40, "text-anchor", n > 8 ? "end" : "middle");
                if (n > 8) builder.AddAttribute(41, "transform", $"rotate(-45 {F(center)} {F(y)})");
            }
            builder.AddContent(42, CategoryText(categories[c]));
            builder.CloseElement();
        }

        // Axis lines.
        builder.OpenElement(43, "path");
        builder.AddAttribute(44, "d", $"M{F(left)} {F(top)} V{F(top + plotH)} H{F(left + plotW)}");
        builder.AddAttribute(45, "stroke", "#888");
        builder.AddAttribute(46, "fill", "none");
        builder.CloseElement();

        for (var i = 0; i < series.Count; i++)
        {
            var s = series[i];
            var color = string.IsNullOrEmpty(s.Color) ? Palette[i % Palette.Length] : s.Color;
            var type = s.Type ?? ChartSeriesType.Column;

            if (type is ChartSeriesType.Bar or ChartSeriesType.Column)
            {
                var g = barGroups.IndexOf(GroupKey(i));
                var width = band * 0.8 / Math.Max(barGroups.Count, 1);
                foreach (var p in points[i])
                {
                    var a = ValuePos(lower[i][p.Category]);
                    var b = ValuePos(upper[i][p.Category]);
                    var offset = CategoryCenter(p.Category) - band * 0.4 + g * width;
                    builder.OpenElement(47, "rect");
                    builder.AddAttribute(48, "x", F(horizontal ? Math.Min(a, b) : offset));
                    builder.AddAttribute(49, "y", F(horizontal ? offset : Math.Min(a, b)));
                    builder.AddAttribute(50, "width", F(horizontal ? Math.Abs(b - a) : width));
                    builder.AddAttribute(51, "height", F(horizontal ? width : Math.Abs(b - a)));
                    builder.AddAttribute(52, "fill", color);
                    Tooltip(builder, s, p, categories[p.Category]);
                    builder.CloseElement();
                }
            }
            else
            {
                // Area and line: a point per category at its center, the area filled down to the
                // series below it in the stack.
                string At(int c, double v) => horizontal
                    ? $"{F(ValuePos(v))},{F(CategoryCenter(c))}"
                    : $"{F(CategoryCenter(c))},{F(ValuePos(v))}";
                var upperLine = Enumerable.Range(0, categories.Count).Select(c => At(c, upper[i][c])).ToList();
                if (type == ChartSeriesType.Area && upperLine.Count > 0)
                {
                    var lowerLine = Enumerable.Range(0, categories.Count).Reverse().Select(c => At(c, lower[i][c]));
                    builder.OpenElement(53, "polygon");
                    builder.AddAttribute(54, "points", string.Join(" ", upperLine.Concat(lowerLine)));
                    builder.AddAttribute(55, "fill", color);
                    builder.AddAttribute(56, "fill-opacity", "0.6");
                    builder.CloseElement();
                }
                builder.OpenElement(57, "polyline");
                builder.AddAttribute(58, "points", string.Join(" ", upperLine));
                builder.AddAttribute(59, "fill", "none");
                builder.AddAttribute(60, "stroke", color);
                builder.AddAttribute(61, "stroke-width", "2");
                builder.CloseElement();
                foreach (var p in points[i])
                {
                    var xy = At(p.Category, upper[i][p.Category]).Split(',');
                    builder.OpenElement(62, "circle");
                    builder.AddAttribute(63, "cx", xy[0]);
                    builder.AddAttribute(64, "cy", xy[1]);
                    builder.AddAttribute(65, "r", "3");
                    builder.AddAttribute(66, "fill", color);
                    Tooltip(builder, s, p, categories[p.Category]);
                    builder.CloseElement();
                }
            }
        }
        builder.CloseElement();

        // In this stub Bottom, Left and Right legends all go below the SVG, unlike Telerik, which
        // places Left and Right legends beside the plot area.
        if (chart.LegendVisible && chart.LegendPosition != ChartLegendPosition.Top) Legend(builder, series);
    }

    private static void Tooltip(RenderTreeBuilder builder, ChartSeries s, Point p, object? category)
    {
        if (!s.TooltipVisible) return;
        var context = new ChartSeriesTooltipTemplateContext
        {
            DataItem = p.Item,
            Category = category,
            Value = p.Raw,
            FormattedValue = Convert.ToString(p.Raw, CultureInfo.CurrentCulture)
        };
        // Each bar or point gets an SVG title child, which the browser shows as its own plain text
        // tooltip on hover, so only the text of a Template's markup appears. Telerik shows a
        // styled tooltip popup instead.
        builder.OpenRegion(99);
        builder.OpenElement(100, "title");
        if (s.TooltipTemplate != null)
            builder.AddContent(101, s.TooltipTemplate(context));
        else
            builder.AddContent(102, $"{s.Name}: {context.FormattedValue}");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Legend(RenderTreeBuilder builder, List<ChartSeries> series)
    {
        builder.OpenRegion(199);
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "k-chart-legend");
        builder.AddAttribute(202, "style", "display:flex;flex-wrap:wrap;justify-content:center;gap:1rem;font-size:.85rem");
        for (var i = 0; i < series.Count; i++)
        {
            var color = string.IsNullOrEmpty(series[i].Color) ? Palette[i % Palette.Length] : series[i].Color;
            builder.OpenElement(203, "span");
            builder.OpenElement(204, "span");
            builder.AddAttribute(205, "style", $"display:inline-block;width:.8rem;height:.8rem;margin-right:.3rem;background:{color}");
            builder.CloseElement();
            builder.AddContent(206, series[i].Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    public void Dispose() => _disposed = true;
}
