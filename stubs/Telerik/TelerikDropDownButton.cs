// Stand-in for Telerik UI for Blazor's TelerikDropDownButton, DropDownButtonItem and
// DropDownButtonPopupSettings: a button that opens a plain list of item buttons; not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

/// <summary>
/// Clicking the button opens or closes the popup with DropDownButtonItems; clicking an item runs
/// its OnClick and closes the popup.
/// </summary>
public class TelerikDropDownButton : ComponentBase
{
    private bool _open;

    [Parameter] public RenderFragment? DropDownButtonContent { get; set; }
    [Parameter] public RenderFragment? DropDownButtonItems { get; set; }
    [Parameter] public RenderFragment? DropDownButtonSettings { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? FillMode { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;

    internal string? PopupWidth { get; private set; }
    internal string? PopupHeight { get; private set; }

    internal void SetPopupSize(string? width, string? height)
    {
        if (width == PopupWidth && height == PopupHeight) return;
        PopupWidth = width;
        PopupHeight = height;
        StateHasChanged();
    }

    internal void Close()
    {
        _open = false;
        StateHasChanged();
    }

    /// <summary>
    /// Clicking outside the button leaves the popup open in this stub; only the button itself or an
    /// item closes it, whereas Telerik's DropDownButton also closes its popup on an outside click.
    /// </summary>
    private void Toggle() => _open = !_open;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"k-dropdown-button {Class}".Trim());
        builder.AddAttribute(2, "style", "position:relative;display:inline-block");

        builder.OpenComponent<CascadingValue<TelerikDropDownButton>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(inner =>
        {
            inner.AddContent(7, DropDownButtonSettings);

            inner.OpenElement(8, "button");
            inner.AddAttribute(9, "type", "button");
            inner.AddAttribute(10, "class", "k-button k-menu-button" + (string.IsNullOrEmpty(FillMode) ? "" : " k-button-" + FillMode));
            inner.AddAttribute(11, "aria-expanded", _open ? "true" : "false");
            inner.AddAttribute(12, "disabled", !Enabled);
            inner.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            if (!string.IsNullOrEmpty(Icon))
            {
                inner.OpenElement(14, "i");
                inner.AddAttribute(15, "class", "k-button-icon " + Icon);
                inner.CloseElement();
            }
            inner.AddContent(16, DropDownButtonContent);
            inner.CloseElement();

            // The popup is drawn inside the button's own relatively positioned div, whereas
            // Telerik's component renders its popups into the container of TelerikRootComponent.
            if (_open)
            {
                var style = "position:absolute;z-index:1000;display:block";
                if (!string.IsNullOrEmpty(PopupWidth)) style += ";width:" + PopupWidth;
                if (!string.IsNullOrEmpty(PopupHeight)) style += ";height:" + PopupHeight + ";overflow:auto";
                inner.OpenElement(17, "div");
                inner.AddAttribute(18, "class", "k-popup k-menu-group");
                inner.AddAttribute(19, "style", style);
                inner.AddContent(20, DropDownButtonItems);
                inner.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}

public class DropDownButtonItem : ComponentBase
{
    [CascadingParameter] public TelerikDropDownButton? Button { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    private async Task HandleClick(MouseEventArgs args)
    {
        await OnClick.InvokeAsync(args);
        Button?.Close();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", $"k-menu-item {Class}".Trim());
        builder.AddAttribute(3, "disabled", !Enabled);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}

public class DropDownButtonPopupSettings : ComponentBase
{
    [CascadingParameter] public TelerikDropDownButton? Button { get; set; }

    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }

    protected override void OnParametersSet() => Button?.SetPopupSize(Width, Height);

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}
