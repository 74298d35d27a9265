// Stand-in for Telerik UI for Blazor's TelerikDropDownList and DropDownListPopupSettings: a native
// <select> with two-way binding; not the vendor's code.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// One option per item of Data: the text is the item's TextField property, the value its
/// ValueField property. Without TextField/ValueField the item itself is used for both.
/// Choosing an option sets Value to that item's value. The items are taken as objects, so the
/// caller names only TValue.
/// </summary>
public class TelerikDropDownList<TValue> : ComponentBase
{
    [Parameter] public IEnumerable<object>? Data { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public string TextField { get; set; } = "Text";
    [Parameter] public string ValueField { get; set; } = "Value";
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string? DefaultText { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private static object? Read(object? item, string field)
    {
        if (item is null) return null;
        var property = item.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
        return property is null ? item : property.GetValue(item);
    }

    private TValue? ValueOf(object? item)
    {
        var raw = Read(item, ValueField);
        if (raw is TValue typed) return typed;
        if (raw is null) return default;
        var target = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return (TValue)(target.IsEnum ? Enum.ToObject(target, raw) : Convert.ChangeType(raw, target, CultureInfo.InvariantCulture));
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var items = Data?.ToList() ?? [];
        if (!int.TryParse(e.Value?.ToString(), out var index)) return;

        Value = index >= 0 && index < items.Count ? ValueOf(items[index]) : default;
        await ValueChanged.InvokeAsync(Value!);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var items = Data?.ToList() ?? [];
        var selected = items.FindIndex(i => EqualityComparer<TValue>.Default.Equals(ValueOf(i), Value));

        builder.AddContent(0, ChildContent);

        builder.OpenElement(4, "select");
        builder.AddAttribute(5, "id", Id);
        builder.AddAttribute(6, "class", $"k-dropdownlist {Class}".Trim());
        builder.AddAttribute(7, "disabled", !Enabled);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        if (selected < 0 && DefaultText != null)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", "-1");
            builder.AddAttribute(11, "selected", true);
            builder.AddContent(12, DefaultText);
            builder.CloseElement();
        }
        for (var i = 0; i < items.Count; i++)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", i.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(15, "selected", i == selected);
            builder.AddContent(16, Convert.ToString(Read(items[i], TextField), CultureInfo.CurrentCulture));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>
/// Popup settings of the drop-down list. A native select opens the browser's own list, which
/// sizes itself, so Height and Width are taken and not applied.
/// </summary>
public class DropDownListPopupSettings : ComponentBase
{
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Width { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}
