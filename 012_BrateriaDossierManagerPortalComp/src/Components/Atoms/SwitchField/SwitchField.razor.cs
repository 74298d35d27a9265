/*
 * Renders a Bootstrap form-switch as a checkbox input with a label. The component keeps no state
 * of its own. A change event is turned into a bool and passed to ValueChanged, and the checked
 * state comes only from Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.SwitchField;

/// <summary>
/// A labelled on/off switch. A flip is reported through ValueChanged; the switch shows Value as
/// the parent passes it back.
/// </summary>
public class SwitchField : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Value { get; set; }
    [Parameter] public EventCallback<bool> ValueChanged { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// A checkbox's change event carries a bool. Any value other than true is reported as off.
    /// </summary>
    private Task HandleChangeAsync(ChangeEventArgs args) => ValueChanged.InvokeAsync(args.Value is true);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Extra classes are appended after the fixed switch classes.
        builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(Class) ? "form-check form-switch" : $"form-check form-switch {Class}");

        builder.OpenElement(2, "input");
        // The same Id ties the label to the input. A null Id leaves both attributes out.
        builder.AddAttribute(3, "id", Id);
        builder.AddAttribute(4, "class", "form-check-input");
        builder.AddAttribute(5, "type", "checkbox");
        builder.AddAttribute(6, "role", "switch");
        // A false value leaves the checked attribute out of the markup.
        builder.AddAttribute(7, "checked", Value);
        builder.AddAttribute(8, "disabled", Disabled);
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeAsync));
        builder.CloseElement();

        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "form-check-label");
        builder.AddAttribute(12, "for", Id);
        builder.AddContent(13, Label);
        builder.CloseElement();

        builder.CloseElement();
    }
}
