using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Brateria.DossierManager.Portal.Common.Components.Popup;

/// <summary>
/// Renders a modal popup that stays in the markup at all times and is shown or hidden through an
/// inline display style set by IsOpen. Clicking the backdrop or the close button invokes OnClose
/// with false. IsOpen changes only when the parent passes a new value.
/// </summary>
public class Popup : ComponentBase
{
    private const string ScopeAttribute = "b-4z1b6tw5kg";

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }
    
    [Parameter]
    public bool IsOpen { get; set; }
    
    /// <summary>
    /// flex shows the backdrop; none hides it without removing ChildContent from the render tree.
    /// </summary>
    private string BackdropStyle => IsOpen ? "display: flex;" : "display: none;";

    private async Task ClosePopup()
    {
        // This always passes false, and the popup never changes IsOpen itself.
        await OnClose.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "popup-backdrop");
        builder.AddAttribute(2, "style", BackdropStyle);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopup));
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "popup-wrapper");
        // Stops clicks inside the wrapper from bubbling up to the backdrop, so only a click on the
        // backdrop itself or on the close button closes the popup.
        builder.AddEventStopPropagationAttribute(7, "onclick", true);
        builder.AddAttribute(8, ScopeAttribute);

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "popup-close");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopup));
        builder.AddAttribute(12, ScopeAttribute);
        builder.AddMarkupContent(13, $"<i class=\"bi-x-circle-fill\" {ScopeAttribute}></i>");
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n        ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "popup-container");
        builder.AddAttribute(17, ScopeAttribute);
        builder.AddContent(18, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
