/*
 * One step of the wizard. On initialization it registers itself with the cascading WizardEvvivia.
 * It exposes optional StepAction and StepReset callbacks, which the wizard calls when the current
 * step's action runs or when a jump lands before this step.
 */
using Microsoft.AspNetCore.Components;

namespace Brateria.DossierManager.Portal.Common.Components.Wizard;

public partial class WizardStepEvvivia : ComponentBase
{
    [CascadingParameter]
    [EditorRequired]
    public required WizardEvvivia WizardEvvivia { get; set; }

    [Parameter]
    [EditorRequired]
    public required RenderFragment Content { get; set; }

    [Parameter]
    [EditorRequired]
    public required int StepIndex { get; set; }

    [Parameter]
    public EventCallback StepAction { get; set; }

    [Parameter]
    public EventCallback StepReset { get; set; }

    public async Task InvokeStepActionAsync()
    {
        // Steps with no handler bound are skipped here, so invoking them does nothing.
        if (StepAction.HasDelegate)
        {
            await StepAction.InvokeAsync();    
        }
    }

    public async Task InvokeStepResetAsync()
    {
        if (StepReset.HasDelegate)
        {
            await StepReset.InvokeAsync();
        }
    }

    protected override async void OnInitialized()
    {
        await WizardEvvivia.RegisterStepAsync(this);
    }
}
