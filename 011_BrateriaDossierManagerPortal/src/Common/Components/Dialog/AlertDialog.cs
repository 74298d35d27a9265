using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.Common.Components.Dialog;

/// <summary>
/// A warning that is asked from code: Show opens it with the message and waits for the answer,
/// true for confirm and false for cancel or close. Rendered once in MainLayout and reached through
/// <see cref="DialogService.AlertDialog"/>.
/// </summary>
public class AlertDialog : ComponentBase
{
    private bool? _isVisible;
    private string _message = string.Empty;
    private string? _details;
    private TaskCompletionSource<bool?>? _answer;

    /// <summary>
    /// Opens the warning. A question still open when another is asked is answered with null.
    /// </summary>
    public Task<bool?> Show(string message, string? details = null)
    {
        _answer?.TrySetResult(null);
        _answer = new TaskCompletionSource<bool?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _message = message;
        _details = details;
        _isVisible = true;
        InvokeAsync(StateHasChanged);
        return _answer.Task;
    }

    private void OnResult(bool confirmed)
    {
        _isVisible = null;
        _answer?.TrySetResult(confirmed);
        _answer = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WarningConfirmationDialog>(0);
        builder.AddComponentParameter(1, nameof(WarningConfirmationDialog.IsVisible), _isVisible);
        builder.AddComponentParameter(2, nameof(WarningConfirmationDialog.Message), _message);
        builder.AddComponentParameter(3, nameof(WarningConfirmationDialog.Details), _details);
        builder.AddComponentParameter(4, nameof(WarningConfirmationDialog.OnResult), EventCallback.Factory.Create<bool>(this, OnResult));
        builder.CloseComponent();
    }
}
