/*
 * Renders the user area's side menu: a nav element holding a single NavLink to the notifications
 * page, followed by a divider.
 */
using Microsoft.AspNetCore.Components;
namespace Brateria.DossierManager.Portal.Users.Pages
{
  /// <summary>
  /// The UserNavigation component which is the left hand side menu for the UserArea
  /// </summary>
  public class UserNavigation : ComponentBase
  {
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "nav");
        __builder.AddAttribute(1, "class", "flex-column");
        __builder.AddAttribute(2, "b-rnoo5rzvx5");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "nav-item px-3");
        __builder.AddAttribute(5, "b-rnoo5rzvx5");
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(6);
        __builder.AddComponentParameter(7, "class", "nav-link px-3");
        __builder.AddComponentParameter(8, "href", "notifications");
        // Prefix matching marks the link as active for "notifications" and for any deeper path
        // that starts with it.
        __builder.AddComponentParameter(9, "Match", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.Routing.NavLinkMatch>(global::Microsoft.AspNetCore.Components.Routing.NavLinkMatch.Prefix));
        __builder.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The icon and the label are emitted together as one fixed markup string inside the
            // link.
            __builder2.AddMarkupContent(11, "<i class=\"person-workspace fs-6 me-2\" b-rnoo5rzvx5></i>Notificaties\r\n\t\t");
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        // The divider is placed inside the nav element, after the item div and before the nav is
        // closed.
        __builder.AddMarkupContent(12, "\r\n\r\n    <div class=\"divider\" b-rnoo5rzvx5></div>");
        __builder.CloseElement();
    }
  }
}
