/*
 * Renders one vertical container. The primary button comes first when there is one, then one
 * anchor per item in Actions, in collection order. With no text and no actions the container is
 * rendered empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.ActionLinkList;

/// <summary>
/// An optional primary button (shown when PrimaryActionText is not blank, raising
/// OnPrimaryAction) followed by one link per action, each opening its Url in a new tab.
/// </summary>
public class ActionLinkList : ComponentBase
{
    [Parameter] public string? PrimaryActionText { get; set; }
    [Parameter] public EventCallback OnPrimaryAction { get; set; }
    [Parameter] public IReadOnlyCollection<ActionLinkItem> Actions { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-link-list d-flex flex-column align-items-start gap-1 mt-2");

        // Whitespace-only text counts as none, so no button appears even when OnPrimaryAction is
        // set.
        if (!string.IsNullOrWhiteSpace(PrimaryActionText))
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "action-link-list__primary btn btn-primary");
            builder.AddAttribute(5, "onclick", OnPrimaryAction);
            builder.AddContent(6, PrimaryActionText);
            builder.CloseElement();
        }

        foreach (var action in Actions)
        {
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "action-link-list__link");
            builder.AddAttribute(9, "href", action.Url);
            builder.AddAttribute(10, "target", "_blank");
            // With target _blank, these rel values keep the new tab from getting a reference to
            // this window and from being sent the referrer.
            builder.AddAttribute(11, "rel", "noopener noreferrer");
            builder.AddContent(12, action.Text);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
