// Stand-in for Telerik UI for Blazor's TelerikDatePicker and DatePickerFormatPlaceholder: a native
// <input type="date"> with two-way binding; not the vendor's code.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Binds a DateOnly/DateTime value (nullable or not) to a date input. A picked date outside
/// Min..Max is not taken and the input shows the bound value again. Clearing the input sets a
/// nullable value to null and leaves a non-nullable one unchanged. The browser commits a date
/// with its change event, so typing is not debounced further.
/// </summary>
public class TelerikDatePicker<TValue> : DatePickerBase
{
    private const string InputFormat = "yyyy-MM-dd";

    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public int DebounceDelay { get; set; } = 150;
    [Parameter] public DateTime Min { get; set; } = new(1900, 1, 1);
    [Parameter] public DateTime Max { get; set; } = new(2099, 12, 31);
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal string? Placeholder { get; private set; }

    internal override void SetPlaceholder(string? placeholder)
    {
        if (placeholder == Placeholder) return;
        Placeholder = placeholder;
        StateHasChanged();
    }

    private static DateTime? ToDateTime(TValue? value) => value switch
    {
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTime dt => dt,
        DateTimeOffset dto => dto.DateTime,
        _ => null
    };

    private static TValue FromDateTime(DateTime date)
    {
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        object result = type == typeof(DateOnly) ? DateOnly.FromDateTime(date)
            : type == typeof(DateTimeOffset) ? new DateTimeOffset(date)
            : date;
        return (TValue)result;
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString();
        if (string.IsNullOrEmpty(text))
        {
            if (default(TValue) == null)
            {
                Value = default;
                await ValueChanged.InvokeAsync(Value);
            }
            return;
        }

        if (!DateTime.TryParseExact(text, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var picked)
            || picked < Min.Date || picked > Max)
        {
            return;
        }

        Value = FromDateTime(picked);
        await ValueChanged.InvokeAsync(Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var date = ToDateTime(Value);

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "k-datepicker");
        builder.OpenComponent<CascadingValue<DatePickerBase>>(2);
        builder.AddComponentParameter(3, "Value", this);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddComponentParameter(5, "ChildContent", ChildContent);
        builder.CloseComponent();

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "date");
        builder.AddAttribute(8, "id", Id);
        builder.AddAttribute(9, "class", Class);
        builder.AddAttribute(10, "min", Min.ToString(InputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(11, "max", Max.ToString(InputFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(12, "placeholder", Placeholder);
        builder.AddAttribute(13, "title", date?.ToString(Format ?? "d", CultureInfo.CurrentCulture));
        builder.AddAttribute(14, "disabled", !Enabled);
        builder.AddAttribute(15, "value", date?.ToString(InputFormat, CultureInfo.InvariantCulture) ?? string.Empty);
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// The text shown for each date part while the picker has no value, e.g. Day="dd" Month="MM"
/// Year="yyyy" gives "dd/MM/yyyy" with the picker's separators.
/// </summary>
public class DatePickerFormatPlaceholder : ComponentBase
{
    [CascadingParameter] public DatePickerBase? Picker { get; set; }

    [Parameter] public string? Day { get; set; }
    [Parameter] public string? Month { get; set; }
    [Parameter] public string? Year { get; set; }

    protected override void OnParametersSet()
    {
        var placeholder = string.Join("/", new[] { Day, Month, Year }.Where(p => !string.IsNullOrEmpty(p)));
        Picker?.SetPlaceholder(placeholder);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

/// <summary>The part of the date picker its child components talk to.</summary>
public abstract class DatePickerBase : ComponentBase
{
    internal abstract void SetPlaceholder(string? placeholder);
}
