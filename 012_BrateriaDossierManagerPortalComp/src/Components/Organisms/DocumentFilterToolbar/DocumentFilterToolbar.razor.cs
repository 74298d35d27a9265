/*
 * Renders a sticky row of three EvviviaFilter dropdowns, for states, subsets and tags, each inside
 * a Bootstrap tooltip wrapper. The component keeps no filter state. Each checkbox's checked state
 * comes from the option's IsSelected. A checkbox change forwards the option's Value to the
 * matching Toggled callback, and a clear from a filter forwards to the matching Clear callback.
 * The checked state on screen changes only when the parent passes option lists with updated
 * IsSelected values.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Organisms.DocumentFilterToolbar;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

public class DocumentFilterToolbar : ComponentBase
{
    /// <summary>
    /// Each collection feeds one dropdown. An empty collection still renders the tooltip wrapper
    /// and its EvviviaFilter, just with no items.
    /// </summary>
    [Parameter]
    public IReadOnlyCollection<DocumentFilterToolbarOption> StateOptions { get; set; } = [];

    [Parameter]
    public IReadOnlyCollection<DocumentFilterToolbarOption> SubsetOptions { get; set; } = [];

    [Parameter]
    public IReadOnlyCollection<DocumentFilterToolbarOption> TagOptions { get; set; } = [];

    /// <summary>
    /// Icon classes handed to each filter. All three default to the same funnel icon with a right
    /// margin.
    /// </summary>
    [Parameter]
    public string StateIcon { get; set; } = "bi-funnel me-2";

    [Parameter]
    public string SubsetIcon { get; set; } = "bi-funnel me-2";

    [Parameter]
    public string TagIcon { get; set; } = "bi-funnel me-2";

    /// <summary>
    /// Raised with the toggled option's Value. The checkbox's new checked state is not passed
    /// along, so the handler alone decides whether that value is now selected.
    /// </summary>
    [Parameter]
    public EventCallback<string> StateToggled { get; set; }

    [Parameter]
    public EventCallback<string> SubsetToggled { get; set; }

    [Parameter]
    public EventCallback<string> TagToggled { get; set; }

    /// <summary>
    /// Raised without arguments when the matching filter invokes its OnClear.
    /// </summary>
    [Parameter]
    public EventCallback ClearStateFilters { get; set; }

    [Parameter]
    public EventCallback ClearSubsetFilters { get; set; }

    [Parameter]
    public EventCallback ClearTagFilters { get; set; }

    /// <summary>
    /// Each method forwards to the parent's callback. Wrapping it below in
    /// EventCallback.Factory.Create(this, ...) makes this component the receiver, so it re-renders
    /// after the call.
    /// </summary>
    private Task ToggleStateAsync(string value) => StateToggled.InvokeAsync(value);

    private Task ToggleSubsetAsync(string value) => SubsetToggled.InvokeAsync(value);

    private Task ToggleTagAsync(string value) => TagToggled.InvokeAsync(value);

    private Task ClearStatesAsync() => ClearStateFilters.InvokeAsync();

    private Task ClearSubsetsAsync() => ClearSubsetFilters.InvokeAsync();

    private Task ClearTagsAsync() => ClearTagFilters.InvokeAsync();

    /// <summary>
    /// Sequence numbers are fixed per call site and must stay distinct among siblings so Blazor's
    /// diff can match frames across renders. Any new element needs its own numbers rather than
    /// reusing existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3 dossier-filter-toolbar sticky top mx-0");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "btn-group filter-buttons w-100");
        builder.AddAttribute(6, "role", "group");
        builder.AddAttribute(7, "aria-label", "Filter toolbar");

        // This wrapper carries Bootstrap tooltip data attributes. The tooltip appears only if
        // Bootstrap's tooltip script picks them up.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "data-bs-toggle", "tooltip");
        builder.AddAttribute(10, "data-bs-placement", "top");
        builder.AddAttribute(11, "data-bs-title", "Filter op statussen");
        // Closing the generic over DocumentFilterToolbarOption lets ItemTemplate receive each
        // option with its own type.
        builder.OpenComponent<EvviviaFilter<DocumentFilterToolbarOption>>(12);
        builder.AddComponentParameter(13, "Items", StateOptions);
        builder.AddComponentParameter(14, "OnClear", EventCallback.Factory.Create(this, ClearStatesAsync));
        builder.AddComponentParameter(15, "Title", "Statussen");
        builder.AddComponentParameter(16, "Icon", StateIcon);
        // Given one option, this template returns the markup for its row: a checkbox inside a
        // label with the option's text.
        builder.AddComponentParameter(17, "ItemTemplate", new RenderFragment<DocumentFilterToolbarOption>(option => optionBuilder =>
        {
            optionBuilder.OpenElement(18, "label");
            optionBuilder.AddAttribute(19, "class", "dropdown-item d-flex pl-1");
            optionBuilder.OpenElement(20, "input");
            optionBuilder.AddAttribute(21, "class", "form-check-input me-2");
            optionBuilder.AddAttribute(22, "type", "checkbox");
            // The ChangeEventArgs value is ignored, and only option.Value is sent on to
            // StateToggled.
            optionBuilder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleStateAsync(option.Value)));
            // Read from IsSelected on every render, so a toggle shows up only once the parent
            // passes an updated option.
            optionBuilder.AddAttribute(24, "checked", option.IsSelected);
            // Stops the checkbox click from bubbling to enclosing elements, so only the change
            // handler reacts to it.
            optionBuilder.AddEventStopPropagationAttribute(25, "onclick", true);
            optionBuilder.CloseElement();
            // Only the state filter uses badges. With a non-blank BadgeColour the label goes
            // through BadgeComponent as a small badge; otherwise it is plain text.
            if (!string.IsNullOrWhiteSpace(option.BadgeColour))
            {
                optionBuilder.OpenComponent<BadgeComponent>(26);
                optionBuilder.AddComponentParameter(27, "Colour", option.BadgeColour);
                optionBuilder.AddComponentParameter(28, "Type", "small");
                optionBuilder.AddComponentParameter(29, "Input", option.Label);
                optionBuilder.CloseComponent();
            }
            else
            {
                optionBuilder.AddContent(30, option.Label);
            }
            optionBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        // Whitespace text between the filter wrappers.
        builder.AddMarkupContent(31, "\r\n            ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "data-bs-toggle", "tooltip");
        builder.AddAttribute(34, "data-bs-placement", "top");
        builder.AddAttribute(35, "data-bs-title", "Filter op subsets");
        builder.OpenComponent<EvviviaFilter<DocumentFilterToolbarOption>>(36);
        builder.AddComponentParameter(37, "Items", SubsetOptions);
        builder.AddComponentParameter(38, "OnClear", EventCallback.Factory.Create(this, ClearSubsetsAsync));
        builder.AddComponentParameter(39, "Title", "Subsets");
        builder.AddComponentParameter(40, "Icon", SubsetIcon);
        // Subset rows follow the state template but have no badge branch, so they always show a
        // checkbox and a plain label.
        builder.AddComponentParameter(41, "ItemTemplate", new RenderFragment<DocumentFilterToolbarOption>(option => optionBuilder =>
        {
            optionBuilder.OpenElement(42, "label");
            optionBuilder.AddAttribute(43, "class", "dropdown-item d-flex pl-1");
            optionBuilder.OpenElement(44, "input");
            optionBuilder.AddAttribute(45, "class", "form-check-input me-2");
            optionBuilder.AddAttribute(46, "type", "checkbox");
            // Goes through ToggleSubsetAsync to SubsetToggled, again ignoring the event's own
            // value.
            optionBuilder.AddAttribute(47, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleSubsetAsync(option.Value)));
            optionBuilder.AddAttribute(48, "checked", option.IsSelected);
            optionBuilder.AddEventStopPropagationAttribute(49, "onclick", true);
            optionBuilder.CloseElement();
            optionBuilder.AddMarkupContent(50, "\r\n                            ");
            optionBuilder.AddContent(51, option.Label);
            optionBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n            ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "data-bs-toggle", "tooltip");
        builder.AddAttribute(55, "data-bs-placement", "top");
        builder.AddAttribute(56, "data-bs-title", "Filter op tags");
        builder.OpenComponent<EvviviaFilter<DocumentFilterToolbarOption>>(57);
        builder.AddComponentParameter(58, "Items", TagOptions);
        builder.AddComponentParameter(59, "OnClear", EventCallback.Factory.Create(this, ClearTagsAsync));
        builder.AddComponentParameter(60, "Title", "Tags");
        builder.AddComponentParameter(61, "Icon", TagIcon);
        // Tag rows match the subset rows and are wired to TagToggled and ClearTagFilters.
        builder.AddComponentParameter(62, "ItemTemplate", new RenderFragment<DocumentFilterToolbarOption>(option => optionBuilder =>
        {
            optionBuilder.OpenElement(63, "label");
            optionBuilder.AddAttribute(64, "class", "dropdown-item d-flex pl-1");
            optionBuilder.OpenElement(65, "input");
            optionBuilder.AddAttribute(66, "class", "form-check-input me-2");
            optionBuilder.AddAttribute(67, "type", "checkbox");
            optionBuilder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleTagAsync(option.Value)));
            optionBuilder.AddAttribute(69, "checked", option.IsSelected);
            optionBuilder.AddEventStopPropagationAttribute(70, "onclick", true);
            optionBuilder.CloseElement();
            optionBuilder.AddMarkupContent(71, "\r\n                            ");
            optionBuilder.AddContent(72, option.Label);
            optionBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // These close the btn-group, then the col, then the outer row.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
