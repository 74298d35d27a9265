/*
 * Shows a Telerik stepper header above a card that holds every step's content, with only the
 * current step's block marked visible. NextStep, PreviousStep and SetStep move CurrentStep within
 * the bounds of Steps and then recompute a progress CSS class from it. The header's steps are
 * rendered disabled, and the component renders CurrentStep and the class on each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaStepper;

public class EvviviaStepper : ComponentBase
{
    [Parameter] public List<EvviviaStep> Steps { get; set; } = [];
    /// <summary>
    /// Zero-based index into Steps.
    /// </summary>
    private int CurrentStep { get; set; }
    /// <summary>
    /// Starts at 0% to match CurrentStep 0. Only SetProgress changes it.
    /// </summary>
    private string StepProgressClass { get; set; } = "evvivia-progress-0";
    private string StepperClass => StepProgressClass + " evvivia-margin-bottom-20";

    public void NextStep()
    {
        // Stops at the last step. With an empty Steps list, Count - 1 is -1, so nothing happens.
        if (CurrentStep < Steps.Count - 1)
        {
            CurrentStep++;
            SetProgress();
        }
    }

    public void PreviousStep()
    {
        if (CurrentStep > 0)
        {
            CurrentStep--;
            SetProgress();
        }
    }

    /// <summary>
    /// An out-of-range number leaves CurrentStep unchanged, but the progress class is still
    /// recomputed.
    /// </summary>
    public void SetStep(int stepNumber)
    {
        if (stepNumber >= 0 && stepNumber < Steps.Count)
            CurrentStep = stepNumber;

        SetProgress();
    }

    private void SetProgress()
    {
        // With zero or one step, the division below would divide by zero, so progress stays at 0.
        if (Steps.Count <= 1)
        {
            StepProgressClass = "evvivia-progress-0";
            return;
        }

        // Multiplying before the integer division keeps the percentage whole, e.g. step 2 of 4
        // gives 100 * 2 / 3 = 66, so "evvivia-progress-66".
        StepProgressClass = $"evvivia-progress-{100 * CurrentStep / (Steps.Count - 1)}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikStepper>(0);
        builder.AddComponentParameter(1, "Class", StepperClass);
        builder.AddComponentParameter(2, "Value", CurrentStep);
        // Writes the Telerik stepper's value back into CurrentStep without calling SetProgress, so
        // the progress class does not change on this path.
        builder.AddComponentParameter(3, "ValueChanged",
            EventCallback.Factory.Create<int>(this, value => CurrentStep = value));
        builder.AddAttribute(4, "StepperSteps", (RenderFragment)(stepsBuilder =>
        {
            foreach (var step in Steps)
            {
                stepsBuilder.OpenComponent<StepperStep>(5);
                stepsBuilder.AddComponentParameter(6, "Disabled", true);
                stepsBuilder.AddComponentParameter(7, "Label", step.Label);
                stepsBuilder.AddComponentParameter(8, "Icon", step.Icon);
                stepsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card bg-light p-5");
        // Every step's content is always rendered and only toggled by class. IndexOf returns the
        // first match, so a step instance listed twice is visible only when CurrentStep equals its
        // first position.
        foreach (var step in Steps)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class",
                "step-component " + (Steps.IndexOf(step) == CurrentStep ? "evvivia-visible" : "evvivia-hidden"));
            builder.AddContent(13, step.Content);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
