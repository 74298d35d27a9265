// Stand-in for Telerik UI for Blazor's TreeListColumn and TreeListCheckboxColumn: column
// definitions; not the vendor's code. The portal has no tree list that reads them, so they hold
// their settings and render nothing, as a column definition does on its own.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class TreeListColumn : ComponentBase
{
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public RenderFragment<object>? Template { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

public class TreeListCheckboxColumn : ComponentBase
{
    [Parameter] public bool CheckBoxOnlySelection { get; set; }
    [Parameter] public string? Width { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}
