// Stand-in for Telerik UI for Blazor's TelerikButton, ButtonGroup and ButtonGroupButton: plain
// <button> elements; not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

public class TelerikButton : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", $"k-button {Class}".Trim());
        builder.AddAttribute(3, "disabled", !Enabled);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick.InvokeAsync(e)));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>
/// A row of buttons. With <see cref="ButtonGroupSelectionMode.Single"/> the last clicked button is
/// marked selected; with Multiple each click toggles the button.
/// </summary>
public class TelerikButtonGroup : ComponentBase
{
    private readonly HashSet<ButtonGroupButton> _selected = [];

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public ButtonGroupSelectionMode SelectionMode { get; set; } = ButtonGroupSelectionMode.Single;

    internal bool IsSelected(ButtonGroupButton button) => _selected.Contains(button);

    internal void Clicked(ButtonGroupButton button)
    {
        switch (SelectionMode)
        {
            case ButtonGroupSelectionMode.Single:
                _selected.Clear();
                _selected.Add(button);
                break;
            case ButtonGroupSelectionMode.Multiple:
                if (!_selected.Remove(button))
                    _selected.Add(button);
                break;
        }
        StateHasChanged();
    }

    internal void Remove(ButtonGroupButton button) => _selected.Remove(button);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"k-button-group {Class}".Trim());
        builder.AddAttribute(2, "role", "group");
        builder.OpenComponent<CascadingValue<TelerikButtonGroup>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

public class ButtonGroupButton : ComponentBase, IDisposable
{
    [CascadingParameter] public TelerikButtonGroup? Group { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string? Rounded { get; set; }
    [Parameter] public string? Size { get; set; }
    [Parameter] public string? ThemeColor { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    private async Task HandleClick(MouseEventArgs args)
    {
        // Every click goes through the group, so in this stub a plain ButtonGroupButton becomes
        // selected (Single) or toggles (Multiple) and gets k-selected and aria-pressed. In Telerik
        // UI for Blazor only ButtonGroupToggleButton keeps a selected state, and a
        // ButtonGroupButton just raises OnClick.
        Group?.Clicked(this);
        await OnClick.InvokeAsync(args);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var css = "k-button k-group-button";
        if (!string.IsNullOrEmpty(Rounded)) css += " k-rounded-" + Rounded;
        if (!string.IsNullOrEmpty(Size)) css += " k-button-" + Size;
        if (!string.IsNullOrEmpty(ThemeColor)) css += " k-button-solid-" + ThemeColor;
        if (Group?.IsSelected(this) == true) css += " k-selected";
        if (!string.IsNullOrEmpty(Class)) css += " " + Class;

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", css);
        builder.AddAttribute(3, "disabled", !Enabled);
        builder.AddAttribute(4, "aria-pressed", Group?.IsSelected(this) == true ? "true" : "false");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }

    public void Dispose() => Group?.Remove(this);
}
