// Stand-in for Telerik UI for Blazor: the portal imports these namespaces (using directives only);
// each holds one marker so the namespace exists. Not the vendor's code.
namespace Telerik.Blazor.Components.Grid.Models
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Blazor.Components.Notification
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Blazor.Components.Shared
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Blazor.Components.Tooltip.Common
{
    internal static class NamespaceMarker { }
}
