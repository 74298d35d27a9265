/*
 * Runs a multi-step wizard. Child steps register themselves, and the wizard tracks a zero-based
 * current step that NextStep and PreviousStep keep within 0 to StepCount-1. Registrations made
 * through RegisterStepAsync wait until OnInitialized completes the internal task source.
 * SetCurrentStep jumps directly to a step, resets every step that lies after it, and re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.Common.Components.Wizard;

public partial class WizardEvvivia : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public required RenderFragment ChildContent { get; set; }

    [Parameter]
    [EditorRequired]
    public required int StepCount { get; set; }

    private int _currentStep = 0;
    /// <summary>
    /// This is the percentage of progress: with StepCount 5 and _currentStep 2, the value is
    /// 100.0/4*2 = 50.
    /// </summary>
    private int GetCurrentProgress => (int)(100.0 / (StepCount - 1) * _currentStep);
    /// <summary>
    /// This is completed in OnInitialized, and RegisterStepAsync continuations run only after that.
    /// </summary>
    private readonly TaskCompletionSource<bool> _initializationTcs = new TaskCompletionSource<bool>();
    private readonly List<WizardStepEvvivia> _stepReferences = [];

    public void NextStep()
    {
        if(_currentStep < StepCount - 1)
        {
            _currentStep++;
        }
    }

    public void PreviousStep()
    {
        if (_currentStep > 0)
        {
            _currentStep--;
        }
    }

    public int GetCurrentStep()
    {
        return _currentStep;
    }

    public Task RegisterStepAsync(WizardStepEvvivia step)
    {
        return _initializationTcs.Task.ContinueWith(_ =>
        {
            // A step that registers more than once is added only once here; RegisterStep adds
            // without this check.
            if (!_stepReferences.Contains(step))
            {
                _stepReferences.Add(step);
            }
        });
    }

    internal void OnStepActionCompleted()
    {
        NextStep();
    }

    public void RegisterStep(WizardStepEvvivia step)
    {
        _stepReferences.Add(step);
        StateHasChanged();
    }

    public async Task InvokeCurrentStepActionAsync()
    {
        // The list is indexed by registration order, not by each step's StepIndex.
        if (_currentStep >= 0 && _currentStep < _stepReferences.Count)
        {
            await _stepReferences[_currentStep].InvokeStepActionAsync();
        }
    }

    private async Task InvokeStepReset()
    {
        foreach (var step in _stepReferences)
        {
            // StepIndex is treated as one-based. With _currentStep 1, steps with StepIndex 3 and
            // higher are reset (3-1=2 > 1), while StepIndex 2, the current step, is kept.
            if (step.StepIndex - 1 > _currentStep)
            {
                await step.InvokeStepResetAsync();    
            }
        }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        _initializationTcs.TrySetResult(true);
    }

    public async void SetCurrentStep(int stepIndex)
    {
        _currentStep = stepIndex;
        await InvokeStepReset();
        StateHasChanged();
    }

    private static string GetWidthClass(int progress)
    {
        // This rounds to the nearest ten: 46 gives 4.6, then 5, then "width-50". Math.Round rounds
        // halves to even, so 25 gives 2.5, then 2, then "width-20".
        int roundedProgress = (int)Math.Round(progress / 10.0) * 10;
        return $"width-{roundedProgress}";
    }
}
