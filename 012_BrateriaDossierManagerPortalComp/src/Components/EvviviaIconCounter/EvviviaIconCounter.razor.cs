/*
 * Shows ChildContent with a Bootstrap pill badge holding Count laid over it. When Count is zero or
 * negative nothing is rendered at all, and that includes the wrapped content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaIconCounter;

public class EvviviaIconCounter : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public RenderFragment ChildContent { get; set; } = null!;


    [Parameter()]
    public string BadgeClass { get; set; } = string.Empty;

    [Parameter]
    public int Count { get; set; }

    /// <summary>
    /// BadgeClass is put in front of the fixed classes. Trim removes the leading space left when it
    /// is empty.
    /// </summary>
    private string CounterClass =>
        $"{BadgeClass} transform-move position-absolute top-20 start-100 badge rounded-pill bg-danger font-size-0-65rem"
            .Trim();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Count > 0)
        {
            // The outer span is position-relative, so the absolutely positioned badge is placed
            // relative to the child content.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "position-relative d-inline-block");
            builder.AddContent(3, ChildContent);
            builder.AddMarkupContent(4, "\r\n\r\n        ");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", CounterClass);
            builder.AddContent(8, Count);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
