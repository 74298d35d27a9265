using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.Users.Pages;

/// <summary>
/// Asks before the notifications selected on the notifications page are removed; opened through
/// DialogService.ConfirmDeleteNotifications, which hands over the user id and the selected ids
/// with SetData first.
/// </summary>
public partial class ConfirmDeleteNotificationsDialog : ComponentBase
{
    private Dialog _dialog = default!;

    private Guid? _userId;
    private List<Guid> _notificationIds = [];

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private INotificationService NotificationService { get; set; } = default!;

    [Inject]
    private ToastService ToastService { get; set; } = default!;

    [Inject]
    private ILogger<ConfirmDeleteNotificationsDialog> Logger { get; set; } = default!;

    /// <summary>
    /// Takes a copy of the selected ids, so later changes to the page's selection do not change
    /// what is removed. Returns whether anything was selected.
    /// </summary>
    public bool SetData(KeyValuePair<Guid, List<Guid>>? userNotificationIds)
    {
        if (userNotificationIds is null)
        {
            return false;
        }

        _userId = userNotificationIds.Value.Key;
        _notificationIds = userNotificationIds.Value.Value.ToList();
        return _notificationIds.Count > 0;
    }

    private async Task DeleteNotifications()
    {
        try
        {
            if (_userId != null && _notificationIds.Count > 0)
            {
                await NotificationService.MarkNotificationsAsRemoved(_notificationIds, _userId.Value);

                ToastService.OpenSuccessToast(
                    "Het verwijderen van de notificaties is gelukt.",
                    "Notificaties verwijderd.");

                await OnSubmitCallBack.InvokeAsync();
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "Removing notifications of user {UserId} failed", _userId);
            ToastService.OpenErrorToast(
                "Het verwijderen van de notificaties is mislukt. Probeer het nog eens.",
                "Notificaties verwijderen mislukt.");
        }

        await _dialog.Close();
    }

    private async void CloseCallBackInternal()
    {
        _userId = null;
        _notificationIds = [];
        await CloseCallBack.InvokeAsync();
    }
}
