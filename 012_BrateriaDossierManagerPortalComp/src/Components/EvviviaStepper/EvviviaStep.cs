/*
 * One stepper step: a header label, an optional icon, and the body shown while it is current.
 */
using Microsoft.AspNetCore.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaStepper;

public class EvviviaStep
{
    public string Label { get; set; } = "";
    public string? Icon { get; set; }
    public RenderFragment? Content { get; set; }
}
