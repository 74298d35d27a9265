using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.StatusMessage;

/// <summary>
/// A one-line alert coloured by Tone, with an optional icon and an optional action link that
/// raises OnAction. The action appears only when ActionText is not blank.
/// </summary>
public class StatusMessage : ComponentBase
{
    [Parameter] public string Message { get; set; } = string.Empty;
    [Parameter] public StatusMessageTone Tone { get; set; } = StatusMessageTone.Info;
    [Parameter] public string? IconClass { get; set; }
    [Parameter] public string? ActionText { get; set; }
    [Parameter] public EventCallback OnAction { get; set; }

    private string ToneClass => Tone switch
    {
        StatusMessageTone.Success => "alert-success",
        StatusMessageTone.Error => "alert-danger",
        _ => "alert-info"
    };

    /// <summary>
    /// Callers pass either "bi-name" or "bi bi-name"; both give "bi bi-name".
    /// </summary>
    private static string IconClasses(string icon) => icon.StartsWith("bi ", StringComparison.Ordinal) ? icon : "bi " + icon;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"status-message status-message--{Tone.ToString().ToLowerInvariant()} alert {ToneClass} d-flex align-items-start mb-0");
        // Errors interrupt a screen reader; other tones are announced politely.
        builder.AddAttribute(2, "role", Tone == StatusMessageTone.Error ? "alert" : "status");

        if (!string.IsNullOrWhiteSpace(IconClass))
        {
            builder.OpenElement(3, "i");
            builder.AddAttribute(4, "class", "status-message__icon " + IconClasses(IconClass) + " me-2");
            builder.AddAttribute(5, "aria-hidden", "true");
            builder.CloseElement();
        }

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "status-message__text flex-grow-1");
        builder.AddContent(8, Message);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(ActionText))
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "status-message__action btn btn-link p-0 ms-2 align-baseline");
            builder.AddAttribute(12, "onclick", OnAction);
            builder.AddContent(13, ActionText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
