// Stand-in for Telerik UI for Blazor's TelerikRootComponent: wraps the layout in a plain div; not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class TelerikRootComponent : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "telerik-blazor k-root");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
