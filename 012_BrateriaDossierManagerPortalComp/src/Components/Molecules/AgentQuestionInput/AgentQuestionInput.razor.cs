/*
 * Works as a controlled input. The textarea shows only the Value parameter, each input event
 * reports the new text through HandleInputAsync, and the parent must pass that text back as Value.
 * The send button only raises OnSubmit and does not read the text, so the parent takes the
 * question from its own bound value. An outer block holds a flex row with the field and button,
 * and the optional message sits below that row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.AgentQuestionInput;

/// <summary>
/// Text area for a question with a send button. Every keystroke goes to ValueChanged; the button
/// raises OnSubmit. While IsLoading both are locked and the button shows a spinner. A
/// ValidationMessage marks the field invalid and is shown below it.
/// </summary>
public class AgentQuestionInput : ComponentBase
{
    [Parameter] public string Value { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EventCallback OnSubmit { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public string? ValidationMessage { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string SubmitText { get; set; } = string.Empty;

    private bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    /// <summary>
    /// A null event value is reported as an empty string, so ValueChanged never receives null.
    /// </summary>
    private Task HandleInputAsync(ChangeEventArgs args) => ValueChanged.InvokeAsync(args.Value?.ToString() ?? string.Empty);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "agent-question-input");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex align-items-start gap-2");

        builder.OpenElement(4, "textarea");
        builder.AddAttribute(5, "class", HasValidationMessage ? "form-control is-invalid" : "form-control");
        builder.AddAttribute(6, "rows", "2");
        builder.AddAttribute(7, "placeholder", Placeholder);
        builder.AddAttribute(8, "value", Value);
        builder.AddAttribute(9, "disabled", IsLoading);
        // oninput fires on every keystroke, whereas onchange would fire only when the field loses
        // focus.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInputAsync));
        builder.CloseElement();

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "btn btn-primary");
        builder.AddAttribute(14, "disabled", IsLoading);
        // Wraps OnSubmit so the click's mouse arguments are dropped; the callback is raised with
        // no value.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSubmit.InvokeAsync()));
        if (IsLoading)
        {
            builder.AddMarkupContent(16, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>");
        }
        builder.AddContent(17, SubmitText);
        builder.CloseElement();

        builder.CloseElement();

        if (HasValidationMessage)
        {
            builder.OpenElement(18, "div");
            // Bootstrap shows invalid-feedback only next to an invalid sibling field. This div
            // sits outside the row that holds the textarea, so d-block is what makes it visible.
            builder.AddAttribute(19, "class", "invalid-feedback d-block");
            builder.AddContent(20, ValidationMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
