using Microsoft.AspNetCore.Components;

namespace Brateria.DossierManager.Portal.TenantAdmin.Pages
{
  /// <summary>
  /// The TenantAdmin component - Contains the left hand side menu and serves as a container for the Right hand component
  /// </summary>
  public class TenantAdminNavigation : ComponentBase
  {
    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Both components in this file build an empty render tree, so placing either one on a page
    /// adds no markup.
    /// </summary>
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
  }
  /// <summary>
  /// The TenantAdmin component - Contains the left hand side menu and serves as a container for the Right hand component
  /// </summary>
  public class TenantAdmin : ComponentBase
  {
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
  }
}
