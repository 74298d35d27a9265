// Stand-in for Telerik UI for Blazor's TelerikNotification and NotificationModel: a fixed
// container of toast messages; not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

public enum NotificationHorizontalPosition
{
    Left,
    Center,
    Right
}

public enum NotificationVerticalPosition
{
    Top,
    Bottom
}

/// <summary>One message. CloseAfter is in milliseconds; 0 keeps it until it is closed.</summary>
public class NotificationModel
{
    public string? Text { get; set; }
    public string? ThemeColor { get; set; }
    public int CloseAfter { get; set; } = 5000;
    public bool Closable { get; set; } = true;
}

/// <summary>
/// Show adds a message, drawn with Template (or its Text), which closes itself after CloseAfter
/// milliseconds; Hide and HideAll take messages away at once.
/// </summary>
public class TelerikNotification : ComponentBase, IDisposable
{
    private readonly List<NotificationModel> _shown = [];
    private readonly CancellationTokenSource _disposed = new();

    [Parameter] public string? Class { get; set; }
    [Parameter] public NotificationHorizontalPosition HorizontalPosition { get; set; } = NotificationHorizontalPosition.Right;
    [Parameter] public NotificationVerticalPosition VerticalPosition { get; set; } = NotificationVerticalPosition.Bottom;
    [Parameter] public RenderFragment<NotificationModel>? Template { get; set; }

    public void Show(NotificationModel model)
    {
        _shown.Add(model);
        _ = InvokeAsync(StateHasChanged);
        if (model.CloseAfter > 0)
        {
            _ = CloseLater(model, model.CloseAfter);
        }
    }

    public void Hide(NotificationModel model)
    {
        if (_shown.Remove(model))
            _ = InvokeAsync(StateHasChanged);
    }

    public void HideAll()
    {
        _shown.Clear();
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task CloseLater(NotificationModel model, int milliseconds)
    {
        try
        {
            await Task.Delay(milliseconds, _disposed.Token);
            await InvokeAsync(() => Hide(model));
        }
        catch (OperationCanceledException)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var horizontal = HorizontalPosition switch
        {
            NotificationHorizontalPosition.Left => "left:1rem",
            NotificationHorizontalPosition.Center => "left:50%;transform:translateX(-50%)",
            _ => "right:1rem"
        };
        var vertical = VerticalPosition == NotificationVerticalPosition.Top ? "top:1rem" : "bottom:1rem";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"k-notification-group {Class}".Trim());
        builder.AddAttribute(2, "style", $"position:fixed;z-index:12000;{horizontal};{vertical}");
        foreach (var model in _shown)
        {
            builder.OpenElement(3, "div");
            builder.SetKey(model);
            builder.AddAttribute(4, "role", "alert");
            builder.AddAttribute(5, "class", "k-notification" + (string.IsNullOrEmpty(model.ThemeColor) ? "" : " k-notification-" + model.ThemeColor));
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "k-notification-content");
            if (Template != null)
                builder.AddContent(8, Template(model));
            else
                builder.AddContent(9, model.Text);
            builder.CloseElement();
            if (model.Closable)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "k-notification-actions btn-close");
                builder.AddAttribute(13, "aria-label", "Sluiten");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hide(model)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    public void Dispose()
    {
        _disposed.Cancel();
        _disposed.Dispose();
    }
}
