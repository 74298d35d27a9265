using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.AgentMessageBubble;

/// <summary>
/// One message of the agent conversation, styled by its author. While IsStreaming the text is
/// still growing: the bubble is marked busy and shows a cursor after the text.
/// </summary>
public class AgentMessageBubble : ComponentBase
{
    [Parameter] public string Text { get; set; } = string.Empty;
    [Parameter] public AgentMessageAuthor Author { get; set; }
    [Parameter] public bool IsStreaming { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"agent-message-bubble agent-message-bubble--{Author.ToString().ToLowerInvariant()}");
        builder.AddAttribute(2, "aria-busy", IsStreaming ? "true" : null);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "agent-message-bubble__text");
        builder.AddContent(5, Text);
        builder.CloseElement();

        if (IsStreaming)
        {
            builder.AddMarkupContent(6, "<span class=\"agent-message-bubble__cursor\" aria-hidden=\"true\"></span>");
        }

        builder.CloseElement();
    }
}
