/*
 * Renders a small status bubble made of an icon element, styled only by IconClass, and the Text
 * label. Both are parameters with defaults.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.AgentThinkingBubble;

public class AgentThinkingBubble : ComponentBase
{
    [Parameter]
    public string Text { get; set; } = "Aan het denken...";

    [Parameter]
    public string IconClass { get; set; } = "bi-cpu";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "agent-thinking-bubble");
        // role=status with aria-live=polite lets screen readers announce changes to Text without
        // interrupting the user.
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        // The icon shell is aria-hidden, so assistive technology reads only the text and skips the
        // icon.
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "agent-thinking-bubble__icon-shell");
        builder.AddAttribute(7, "aria-hidden", "true");
        builder.OpenElement(9, "i");
        builder.AddAttribute(10, "class", IconClass);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenElement(13, "span");
        builder.AddContent(15, Text);
        builder.CloseElement();
        builder.CloseElement();
    }
}
