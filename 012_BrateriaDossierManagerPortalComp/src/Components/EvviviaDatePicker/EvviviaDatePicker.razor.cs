using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaDatePicker;

/// <summary>
/// Telerik date picker bound to a nullable DateOnly. A picked date goes to BoundDateChanged; the
/// picker shows BoundDate as the parent passes it back.
/// </summary>
public class EvviviaDatePicker : ComponentBase
{
    [Parameter] public DateOnly? BoundDate { get; set; }
    [Parameter] public EventCallback<DateOnly?> BoundDateChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikDatePicker<DateOnly?>>(0);
        builder.AddComponentParameter(1, "Class", "evvivia-date-picker");
        builder.AddComponentParameter(2, "Value", BoundDate);
        builder.AddComponentParameter(3, "ValueChanged", BoundDateChanged);
        builder.CloseComponent();
    }
}
