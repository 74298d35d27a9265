/*
 * Renders a modal dialog frame: an optional header with a title and close button, the caller's
 * body content, and an optional footer with cancel and confirm buttons. The caller owns visibility
 * and actions. IsVisible only picks a fade class, both close buttons invoke CloseCallBack, and the
 * confirm button invokes OnSubmitCallBack. While IsLoading is true, the close and cancel buttons
 * are disabled and the confirm button drops its icon and gets the loading flag. Every element
 * carries the CssScope attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Templates.ModalDialogShell;

public class ModalDialogShell : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on every element so the component's scoped stylesheet matches
    /// it. It must equal that stylesheet's scope identifier.
    /// </summary>
    private const string CssScope = "b-w5qsxqc57j";

    [Parameter] public string? Title { get; set; }
    [Parameter] public RenderFragment? BodyTemplate { get; set; }
    [Parameter] public string? DialogConfirmButtonText { get; set; }
    [Parameter] public string? DialogCancelButtonText { get; set; }
    [Parameter] public bool FooterEnabled { get; set; } = true;
    [Parameter] public string? DialogSize { get; set; }
    [Parameter] public string? ConfirmIconText { get; set; }
    [Parameter, EditorRequired] public EventCallback OnSubmitCallBack { get; set; }
    [Parameter, EditorRequired] public EventCallback CloseCallBack { get; set; }
    [Parameter, EditorRequired] public bool? IsVisible { get; set; }
    [Parameter] public bool? IsConfirmButtonDisabled { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public bool AllowBodyOverflow { get; set; }
    [Parameter] public Colour ConfirmButtonColour { get; set; } = Colour.Success;

    /// <summary>
    /// A null IsVisible gives no animation class, so the dialog shows with neither fade.
    /// </summary>
    private string ModalAnimationClass => IsVisible == true
        ? "modal-fade-in"
        : IsVisible == false
            ? "modal-fade-out"
            : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A blank or whitespace DialogSize is treated as absent. Any other value is copied
        // verbatim as a CSS class.
        var sizeClass = string.IsNullOrWhiteSpace(DialogSize) ? string.Empty : DialogSize;
        var overflowClass = AllowBodyOverflow ? "modal-allow-body-overflow" : string.Empty;

        builder.OpenElement(0, "div");
        // Empty parts leave extra spaces in the class string. For example, default size and
        // overflow with IsVisible false give "modal  modal-fade-out ", which browsers tolerate.
        builder.AddAttribute(1, "class", $"modal {sizeClass} {ModalAnimationClass} {overflowClass}");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "data-bs-backdrop", "static");
        builder.AddAttribute(4, CssScope);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "modal-dialog modal-dialog-centered modal-dialog-scrollable");
        builder.AddAttribute(7, CssScope);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-content");
        builder.AddAttribute(10, CssScope);

        // The header, including its close button, appears only when Title is non-empty. With no
        // Title and FooterEnabled false, no rendered button calls CloseCallBack.
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-header");
            builder.AddAttribute(13, CssScope);

            builder.OpenElement(14, "h5");
            builder.AddAttribute(15, "class", "modal-title");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, Title);
            builder.CloseElement();

            // Calls the same CloseCallBack as the footer's cancel button and is disabled while
            // IsLoading is true.
            builder.OpenComponent<EvviviaButton.EvviviaButton>(18);
            builder.AddComponentParameter(19, "Colour", Colour.Secondary);
            builder.AddComponentParameter(20, "Type", Styles.Type.Flat);
            builder.AddComponentParameter(21, "Radius", Radius.Round);
            builder.AddComponentParameter(22, "OnButtonClick", CloseCallBack);
            builder.AddComponentParameter(23, "Disabled", IsLoading);
            builder.AddComponentParameter(24, "ToolTip", "Sluit dialog");
            builder.AddComponentParameter(25, "Icon", "bi-x-lg");
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "modal-body p-3");
        builder.AddAttribute(28, CssScope);
        builder.AddContent(29, BodyTemplate);
        builder.CloseElement();

        if (FooterEnabled)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-footer");
            builder.AddAttribute(32, CssScope);

            builder.OpenComponent<EvviviaButton.EvviviaButton>(33);
            builder.AddComponentParameter(34, "Type", Styles.Type.Flat);
            builder.AddComponentParameter(35, "Colour", Colour.Secondary);
            // A blank cancel text falls back to "Annuleer", just as a blank confirm text falls
            // back to "Opslaan" below.
            builder.AddComponentParameter(36, "ButtonText",
                string.IsNullOrWhiteSpace(DialogCancelButtonText) ? "Annuleer" : DialogCancelButtonText);
            builder.AddComponentParameter(37, "OnButtonClick", CloseCallBack);
            builder.AddComponentParameter(38, "Disabled", IsLoading);
            builder.AddComponentParameter(39, "ToolTip", "Sluit venster");
            builder.CloseComponent();

            // No icon while loading. Otherwise a blank ConfirmIconText gives "bi-floppy", and any
            // other value is prefixed, e.g. "check" becomes "bi-check".
            string? confirmIcon = IsLoading
                ? null
                : string.IsNullOrWhiteSpace(ConfirmIconText) ? "bi-floppy" : "bi-" + ConfirmIconText;

            builder.OpenComponent<EvviviaButton.EvviviaButton>(40);
            builder.AddComponentParameter(41, "Colour", ConfirmButtonColour);
            builder.AddComponentParameter(42, "ButtonText",
                string.IsNullOrWhiteSpace(DialogConfirmButtonText) ? "Opslaan" : DialogConfirmButtonText);
            builder.AddComponentParameter(43, "OnButtonClick", OnSubmitCallBack);
            builder.AddComponentParameter(44, "IsLoading", IsLoading);
            builder.AddComponentParameter(45, "Icon", confirmIcon);
            builder.AddComponentParameter(46, "ToolTip", "Voer actie uit");
            // A null IsConfirmButtonDisabled counts as enabled. Unlike the cancel button, confirm
            // takes IsLoading as its own parameter rather than as Disabled.
            builder.AddComponentParameter(47, "Disabled", IsConfirmButtonDisabled.GetValueOrDefault());
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Closes modal-content, modal-dialog and the outer modal div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
