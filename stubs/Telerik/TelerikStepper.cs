// Stand-in for Telerik UI for Blazor's TelerikStepper and StepperStep: an ordered list of steps;
// not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// Steps before Value are marked done, the step at Value current. Clicking a step that is not
/// disabled sets Value to its index.
/// </summary>
public class TelerikStepper : ComponentBase
{
    private readonly List<StepperStep> _steps = [];

    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }
    [Parameter] public RenderFragment? StepperSteps { get; set; }
    [Parameter] public string? Class { get; set; }

    internal int Register(StepperStep step)
    {
        if (!_steps.Contains(step)) _steps.Add(step);
        return _steps.IndexOf(step);
    }

    internal int IndexOf(StepperStep step) => _steps.IndexOf(step);

    internal void Unregister(StepperStep step) => _steps.Remove(step);

    internal async Task Select(int index)
    {
        if (index == Value) return;
        Value = index;
        await ValueChanged.InvokeAsync(index);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", $"k-stepper {Class}".Trim());
        builder.OpenElement(2, "ol");
        // The list is always laid out horizontally here, whereas Telerik's Stepper has an
        // Orientation parameter that can make it vertical.
        builder.AddAttribute(3, "class", "k-step-list k-step-list-horizontal");
        builder.OpenComponent<CascadingValue<TelerikStepper>>(4);
        builder.AddComponentParameter(5, "Value", this);
        builder.AddComponentParameter(6, "ChildContent", StepperSteps);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class StepperStep : ComponentBase, IDisposable
{
    [CascadingParameter] public TelerikStepper? Stepper { get; set; }

    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void OnInitialized() => Stepper?.Register(this);

    private Task HandleClick(MouseEventArgs _)
        => Disabled || Stepper == null ? Task.CompletedTask : Stepper.Select(Stepper.IndexOf(this));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var index = Stepper?.IndexOf(this) ?? -1;
        var current = Stepper?.Value ?? 0;
        var state = index < current ? " k-step-done" : index == current ? " k-step-current" : "";
        if (Disabled) state += " k-step-disabled";

        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", ("k-step" + state + " " + Class).Trim());
        builder.AddAttribute(2, "aria-current", index == current ? "step" : null);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "k-step-indicator");
        if (!string.IsNullOrEmpty(Icon))
        {
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", "k-step-indicator-icon " + Icon);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(8, Text ?? (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        builder.CloseElement();
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "k-step-label");
        builder.AddContent(11, Label);
        builder.CloseElement();
        builder.CloseElement();
    }

    public void Dispose() => Stepper?.Unregister(this);
}
