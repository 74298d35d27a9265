using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.Common.Components.Loader;

/// <summary>
/// Shows a full-screen progress overlay driven by LoaderService. On initialization it subscribes to
/// the service's OnProgressChanged. Each notification sets the progress and visibility and
/// schedules a re-render. Title and subtext are read from the service at render time, so a SetText
/// call appears on the next render.
/// </summary>
public class Loader : ComponentBase
{
    private int _loaderProgress;
        
    public bool? Visible { get; set; }

    [Inject]
    private LoaderService _loaderService { get; set; } = null!;

    protected override void OnInitialized()
    {
        _loaderService.OnProgressChanged += UpdateProgress;
    }

    public void UpdateProgress(int? progress)
    {
        // A null progress hides the overlay and resets it to 0; any value, including 0, shows it.
        if (!progress.HasValue)
        {
            _loaderProgress = 0;
            Visible = false;
        }
        else
        {
            _loaderProgress = progress.Value;
            Visible = true;
        }

        // InvokeAsync moves the re-render onto the renderer's context, because the event can be
        // raised by any caller; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private static string GetProgressBarColor(int progress)
    {
        return progress == 100 ? "bg-success" : "bg-primary";
    }

    private static string GetProgressBarWidthClass(int progress)
    {
        // Rounds to the nearest ten to pick a CSS class: 47 gives 4.7, which rounds to 5, so
        // "width-50". Math.Round rounds halves to even, so 45 gives "width-40".
        int wrapInt = (int)Math.Round(progress / 10.0) * 10;
        return $"width-{wrapInt}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered unless Visible is true, which includes while it is still null before
        // the first update.
        if (Visible != true)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loading-overlay");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "loading-indicator");

        builder.OpenElement(4, "h4");
        builder.AddContent(5, _loaderService.TitleText);
        builder.CloseElement();

        builder.AddMarkupContent(6, "\r\n            ");

        builder.OpenElement(7, "p");
        builder.AddContent(8, _loaderService.SubText);
        builder.CloseElement();

        builder.AddMarkupContent(9, "\r\n            ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "progress w-100 ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", $" progress-bar {GetProgressBarColor(_loaderProgress)} {GetProgressBarWidthClass(_loaderProgress)}");
        builder.AddAttribute(14, "role", "progressbar");
        builder.AddAttribute(15, "aria-valuenow", _loaderProgress);
        builder.AddAttribute(16, "aria-valuemin", "0");
        builder.AddAttribute(17, "aria-valuemax", "100");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
