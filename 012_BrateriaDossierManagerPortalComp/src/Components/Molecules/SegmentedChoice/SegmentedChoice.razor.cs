/*
 * Renders a button group with one button per option, and marks the option whose Value equals
 * SelectedValue as selected. The component keeps no selection of its own. A click only raises
 * SelectedValueChanged with that option's Value, even for the option already selected. The
 * highlight moves only when the parent passes the new value back through SelectedValue.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.SegmentedChoice;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

public class SegmentedChoice : ComponentBase
{
    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string? SelectedValue { get; set; }

    [Parameter]
    public IReadOnlyCollection<SegmentedChoiceOption> Options { get; set; } = [];

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public EventCallback<string> SelectedValueChanged { get; set; }

    [Parameter]
    public string AriaLabel { get; set; } = "Segmented choice";

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// For example, Class "mt-2" gives "segmented-choice w-100 mt-2", and a null or whitespace
    /// Class adds nothing.
    /// </summary>
    private string RootCssClass => string.IsNullOrWhiteSpace(Class)
        ? "segmented-choice w-100"
        : $"segmented-choice w-100 {Class}";

    /// <summary>
    /// Uses plain string equality, so a null SelectedValue matches no option and every button shows
    /// as unselected.
    /// </summary>
    private string GetButtonCssClass(string optionValue) => optionValue == SelectedValue
        ? "segmented-choice-button btn is-selected"
        : "segmented-choice-button btn is-unselected";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", RootCssClass);
        builder.AddAttribute(3, "role", "group");
        builder.AddAttribute(4, "aria-label", AriaLabel);
        foreach (var option in Options)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", GetButtonCssClass(option.Value));
            // Blazor writes a boolean attribute only when it is true, so enabled buttons carry no
            // disabled attribute.
            builder.AddAttribute(9, "disabled", Disabled);
            // Passed as strings because Blazor drops a boolean false attribute, while aria-pressed
            // needs an explicit "false".
            builder.AddAttribute(10, "aria-pressed", option.Value == SelectedValue ? "true" : "false");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedValueChanged.InvokeAsync(option.Value)));
            builder.AddContent(13, option.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
