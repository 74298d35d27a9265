/*
 * Wraps the shared Dialog component as a yes/no warning prompt. Confirm reports true and cancel
 * reports false, both through OnResult. The parent controls IsVisible and hides the dialog itself.
 * The body shows a warning icon, the message and optional details. SetData changes the text
 * without triggering a render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.Common.Components.Dialog;

public class WarningConfirmationDialog : ComponentBase
{
    /// <summary>
    /// This is assigned by the reference capture at the end of BuildRenderTree, after Dialog is
    /// rendered.
    /// </summary>
    private Dialog? _dialog;

    /// <summary>
    /// Null counts as hidden.
    /// </summary>
    [Parameter, EditorRequired] public bool? IsVisible { get; set; }
    [Parameter, EditorRequired] public EventCallback<bool> OnResult { get; set; }

    [Parameter] public string Title { get; set; } = "Waarschuwing";
    [Parameter] public string Message { get; set; } = "Weet u zeker dat u wilt doorgaan?";
    [Parameter] public string? Details { get; set; }

    [Parameter] public string ConfirmButtonText { get; set; } = "Doorgaan";
    [Parameter] public string CancelButtonText { get; set; } = "Annuleren";
    [Parameter] public string ConfirmIcon { get; set; } = "check-lg";
    [Parameter] public Colour ConfirmColour { get; set; } = Colour.Kopen;

    private async Task OnConfirm() => await OnResult.InvokeAsync(true);
    private async Task OnCancel() => await OnResult.InvokeAsync(false);

    /// <summary>
    /// These are parameter properties, so the parent's next render overwrites any of them it passes
    /// explicitly. No StateHasChanged is called here, so the new text shows on the next render.
    /// </summary>
    public void SetData(string title, string message, string? details = null)
    {
        Title = title;
        Message = message;
        Details = details;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When hidden, no Dialog is in the tree, so Blazor disposes it and creates a fresh one
        // when it is shown again.
        if (!IsVisible.GetValueOrDefault()) return;

        __builder.OpenComponent<Dialog>(0);
        __builder.AddComponentParameter(1, "Title", Title);
        __builder.AddComponentParameter(2, "DialogConfirmButtonText", ConfirmButtonText);
        __builder.AddComponentParameter(3, "DialogCancelButtonText", CancelButtonText);
        __builder.AddComponentParameter(4, "ConfirmIconText", ConfirmIcon);
        __builder.AddComponentParameter(5, "ConfirmButtonColour", ConfirmColour);
        // Using this component as the receiver makes it re-render after each callback runs.
        __builder.AddComponentParameter(6, "OnSubmitCallBack", EventCallback.Factory.Create(this, OnConfirm));
        __builder.AddComponentParameter(7, "CloseCallBack", EventCallback.Factory.Create(this, OnCancel));
        __builder.AddComponentParameter(8, "IsVisible", IsVisible);
        // The nested fragment uses its own fixed sequence numbers, which Blazor needs in order to
        // diff it between renders.
        __builder.AddAttribute(9, "BodyTemplate", (RenderFragment)(body =>
        {
            body.OpenElement(10, "div");
            body.AddAttribute(11, "class", "d-flex align-items-start");
            body.AddMarkupContent(12, "<i class=\"bi bi-exclamation-triangle-fill text-warning me-3 font-size-1-5rem\"></i>\r\n                ");
            body.OpenElement(13, "div");

            body.OpenElement(14, "p");
            body.AddAttribute(15, "class", "mb-0");
            body.AddContent(16, Message);
            body.CloseElement();

            // The muted details line appears only for non-empty text, so both null and "" leave it
            // out.
            if (!string.IsNullOrEmpty(Details))
            {
                body.OpenElement(17, "small");
                body.AddAttribute(18, "class", "text-muted");
                body.AddContent(19, Details);
                body.CloseElement();
            }

            body.CloseElement();
            body.CloseElement();
        }));
        __builder.AddComponentReferenceCapture(20, value => _dialog = (Dialog)value);
        __builder.CloseComponent();
    }
}
