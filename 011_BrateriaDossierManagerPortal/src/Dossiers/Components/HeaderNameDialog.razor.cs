/*
 * Renders a Dialog whose body holds one text input for a new header name, validates it on submit,
 * and reports the result to the parent through callbacks. The parent calls LoadHeaderName to seed
 * the field and reset validation before the dialog is shown. Submit rejects blank or whitespace
 * input by flagging the field, and otherwise passes the name upward and closes the dialog through
 * the captured reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Common.Components.Dialog;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

public class HeaderNameDialog : ComponentBase
{
    private Dialog? _dialog;

    [Parameter]
    public bool? IsVisible { get; set; }

    [Parameter]
    public EventCallback<string> OnSubmitCallBack { get; set; }

    [Parameter]
    public EventCallback CloseCallBack { get; set; }

    private string _headerName = string.Empty;
    /// <summary>
    /// A null value means the input is unchecked; only false applies the is-invalid class and shows
    /// the feedback message.
    /// </summary>
    private bool? _inputIsValid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", "Kolomnaam wijzigen");
        builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, Submit));
        builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseInternal));
        builder.AddComponentParameter(4, "IsVisible", IsVisible);
        builder.AddAttribute(5, "BodyTemplate", (RenderFragment)(body =>
        {
            body.AddMarkupContent(6, "<label for=\"HeaderName\">Nieuwe kolomnaam</label>\r\n\t\t");
            body.OpenElement(7, "input");
            body.AddAttribute(8, "class", "form-control " + (_inputIsValid == false ? "is-invalid" : ""));
            body.AddAttribute(9, "id", "HeaderName");
            body.AddAttribute(10, "type", "text");
            body.AddAttribute(11, "placeholder", _headerName);
            body.AddAttribute(12, "maxlength", "50");
            body.AddAttribute(13, "value", BindConverter.FormatValue(_headerName));
            // The binder copies the typed text into _headerName on change, so Submit reads the
            // latest value.
            body.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => _headerName = value, _headerName));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();
            if (_inputIsValid == false)
            {
                body.AddMarkupContent(15, "<div class=\"invalid-feedback\">\r\n\t\t\t\tDe naam mag niet leeg zijn.\r\n\t\t\t</div>");
            }
        }));
        // The captured reference is null until the first render, which is why Submit checks it
        // before closing.
        builder.AddComponentReferenceCapture(16, reference => _dialog = (Dialog)reference);
        builder.CloseComponent();
    }

    public void LoadHeaderName(string headerName)
    {
        _headerName = headerName;
        // Clears any error left over from an earlier opening.
        _inputIsValid = null;
    }

    private async Task Submit()
    {
        if (string.IsNullOrWhiteSpace(_headerName))
        {
            _inputIsValid = false;
            return;
        }

        // The parent callback is awaited before the dialog closes.
        await OnSubmitCallBack.InvokeAsync(_headerName);
        if (_dialog != null)
        {
            await _dialog.Close();
        }
    }

    private async void CloseInternal()
    {
        // Resets the error so the dialog reopens without the message.
        _inputIsValid = null;
        await CloseCallBack.InvokeAsync();
    }
}
