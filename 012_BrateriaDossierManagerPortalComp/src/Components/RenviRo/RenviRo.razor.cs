/*
 * Shows one centred Telerik notification at a time, with a title heading and text, in a success,
 * error or warning theme. Render captures the TelerikNotification instance. Each Show call stores
 * the title in a field the template reads, hides any open notification, and shows the new one with
 * CloseAfter set to 10000 milliseconds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;

public class RenviRo : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the component has
    /// rendered once. A ShowSuccess, ShowError or ShowWarning call before then throws
    /// InvalidOperationException.
    /// </summary>
    public TelerikNotification? NotificationComponent { get; set; }

    /// <summary>
    /// One title is shared by every notification the template renders. It is null until the first
    /// Show, and then no heading is drawn.
    /// </summary>
    private string? _title { get; set; }

    public void ShowSuccess(string text, string title)
    {
        Show(text, title, "success");
    }

    public void ShowError(string text, string title)
    {
        Show(text, title, "error");
    }

    public void ShowWarning(string text, string title)
    {
        Show(text, title, "warning");
    }

    private void Show(string text, string title, string themeColor)
    {
        var notification = EnsureNotificationComponent();

        _title = title;
        // Hiding first keeps a single notification on screen, so an older notification never
        // appears under the newly stored title.
        notification.HideAll();
        notification.Show(new NotificationModel
        {
            CloseAfter = 10000,
            Text = text,
            ThemeColor = themeColor
        });
    }

    private TelerikNotification EnsureNotificationComponent()
    {
        return NotificationComponent
               ?? throw new InvalidOperationException($"{nameof(NotificationComponent)} should not be null.");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikNotification>(0);
        builder.AddComponentParameter(1, "Class", "renviro custom-notification");
        builder.AddComponentParameter(2, "HorizontalPosition", NotificationHorizontalPosition.Center);
        builder.AddAttribute(3, "Template", new RenderFragment<NotificationModel>(context => contentBuilder =>
        {
            contentBuilder.OpenElement(4, "div");
            contentBuilder.AddAttribute(5, "class", "notification-content");
            if (_title != null)
            {
                contentBuilder.OpenElement(6, "h5");
                contentBuilder.AddContent(7, _title);
                contentBuilder.CloseElement();
            }
            contentBuilder.OpenElement(8, "p");
            contentBuilder.AddContent(9, context.Text);
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
        }));
        builder.AddComponentReferenceCapture(10, value => NotificationComponent = (TelerikNotification)value);
        builder.CloseComponent();
    }
}
