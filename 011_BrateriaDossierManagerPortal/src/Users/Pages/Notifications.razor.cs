/*
 * Shows the signed-in user's notifications page by page, lets the user tick some of them and hands
 * that selection to a confirmation dialog for deletion. Initialization first resolves the active
 * user, then loads the current page, and finally subscribes to the dialog service's refresh event
 * so the list reloads after a deletion; Dispose removes that subscription. Every paging action
 * updates the shared state (zero-based _pageNumber, _pageSize, _totalCount) and then calls
 * GetNotifications. The selection lives in a list paired with the active user's login account id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Formatters;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Users.Pages;

[Route("notifications")]
public partial class Notifications : ComponentBase, IDisposable
{
    private List<NotificationViewModel> _notifications { get; set; } = [];
    private UserViewModel? CurrentActiveUser { get; set; }

    [Inject]
    private IUserService UserService { get; set; } = default!;

    [Inject]
    private INotificationService _notificationService { get; set; } = default!;

    [Inject]
    private IRefreshUserService _refreshUserService { get; set; } = default!;

    private bool _isLoading => _isLoadingUserData || _isLoadingNotifications;
    private bool _isLoadingUserData { get; set; }
    private bool _isLoadingNotifications { get; set; }
    /// <summary>
    /// Key is the active user's login account id and value the selected notification ids; it stays
    /// null when no matching user is found, which makes the selection and toggle methods do
    /// nothing.
    /// </summary>
    private KeyValuePair<Guid, List<Guid>>? _userNotifications { get; set; }



    private int _pageNumber;
    private int _totalCount;
    /// <summary>
    /// Highest zero-based page index, not a page count: 25 items at size 10 give 24 / 10 = 2, so
    /// pages 0 to 2; zero items give -1 / 10 = 0 through integer truncation, so page 0 stays valid.
    /// </summary>
    private int TotalPages => Math.Max((_totalCount - 1) / _pageSize, 0);
    private int _pageSize = 10;
    private bool _isEditingPage;
    private int _inputPage = 1;
    private static readonly List<int> _pageSizes = new() { 10, 20, 50, 100 };

    [Inject]
    private DialogService _dialogService { get; set; } = default!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    [Inject]
    private ToastService _toastService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // User data must be loaded first, because GetNotifications fetches nothing while
        // CurrentActiveUser is null.
        await SetUserData();
        await GetNotifications();
        _dialogService.RefreshNotificationAsync += RefreshNotifications;
        await base.OnInitializedAsync();
    }

    private async Task RefreshNotifications()
    {
        // Drops the current selection, since its ids may belong to notifications that were just
        // deleted.
        _userNotifications?.Value.Clear();
        await GetNotifications();
        // Goes through InvokeAsync because the event may be raised outside the component's render
        // context.
        await InvokeAsync(StateHasChanged);
    }

    private async Task SetUserData()
    {
        _isLoadingUserData = true;
        try
        {
            var signedInUser = await UserService.GetSignedInUser();

            if (signedInUser is not null)
            {
                var users = await UserService.GetUsersBySignedInUser();
                // Of the users returned for the signed-in user, picks the one whose login account
                // id equals the signed-in external user id.
                CurrentActiveUser = users.FirstOrDefault(u => u.UserLoginAccountId == signedInUser.ExternalUserId);

                if (CurrentActiveUser is not null)
                {
                    _userNotifications = new(CurrentActiveUser.UserLoginAccountId, []);
                }
            }
        }
        finally
        {
            _isLoadingUserData = false;
        }
    }

    private void MarkNotificationsAsRead()
    {
        if (_refreshUserService is null)
        {
            throw new InvalidOperationException("RefreshUserService is not initialized.");
        }

        _refreshUserService.RequestUserRefresh();
    }


    public async Task GetNotifications()
    {
        _isLoadingNotifications = true;
        try
        {
            if (CurrentActiveUser is not null)
            {
                var result = await _notificationService.GetNotificationsForUserPaged(
                    CurrentActiveUser.UserLoginAccountId,
                    _pageNumber,
                    _pageSize
                );

                var (notifications, totalCount) = result;

                _notifications = [.. notifications];
                _totalCount = totalCount;

                // If the fetched page holds any unread notification, a user refresh is requested.
                if (_notifications.Any(n => !n.IsRead))
                {
                    MarkNotificationsAsRead();
                }
            }
        }
        finally
        {
            _isLoadingNotifications = false;
        }
    }

    private async Task GoToPageAsync(int page)
    {
        var index = page - 1;
        // The argument is one-based. With TotalPages 2, page 3 gives index 3, so the call is
        // ignored and the current page stays as it was.
        if (index >= 0 && index <= TotalPages)
        {
            _pageNumber = index;
            _inputPage = page;
            await GetNotifications();
        }
    }

    private async Task PreviousPageAsync()
    {
        if (_pageNumber > 0)
        {
            _pageNumber--;
            // Keeps the one-based page input in step with the zero-based index.
            _inputPage = _pageNumber + 1;
            await GetNotifications();
        }
    }

    private async Task NextPageAsync()
    {
        if (_pageNumber < TotalPages)
        {
            _pageNumber++;
            _inputPage = _pageNumber + 1;
            await GetNotifications();
        }
    }

    private void EnablePageEdit()
    {
        _inputPage = _pageNumber + 1;
        _isEditingPage = true;
    }

    private async Task SubmitPageEditAsync()
    {
        _isEditingPage = false;
        await GoToPageAsync(_inputPage);
    }

    private async Task HandlePageInputKeyDownAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            _isEditingPage = false;
            await GoToPageAsync(_inputPage);
        }
    }

    private async Task OnPageSizeChanged(ChangeEventArgs e)
    {
        // Values that do not parse as an integer are ignored. The page resets to the first one,
        // because the old index could lie beyond the new last page.
        if (int.TryParse(e.Value?.ToString(), out var newSize))
        {
            _pageSize = newSize;
            _pageNumber = 0;
            await GetNotifications();
        }
    }

    public MarkupString ToMarkupMessage(string? message)
    {
        // Empty or whitespace messages return empty markup without calling the formatter.
        if (string.IsNullOrWhiteSpace(message))
        {
            return new MarkupString(string.Empty);
        }

        return MessageFormatter.NotificationToMarkupMessage(message);
    }

    /// <summary>
    /// Maps the notification type to icon CSS classes; unlisted types get the bell icon.
    /// </summary>
    static private string GetIcon(NotificationType type) =>
    type switch
    {
        NotificationType.CollaboratorInvited => "bi bi-person-plus",
        NotificationType.SignatureRequestAccepted => "bi bi-calendar-x",
        NotificationType.SignatureRequestDeclined => "bi bi-calendar-x",
        _ => "bi bi-bell"
    };

    private void CheckboxClicked(Guid? notificationId, ChangeEventArgs args)
    {
        if (!notificationId.HasValue || !_userNotifications.HasValue)
        {
            return;
        }

        var userSelectedNotifications = _userNotifications.Value;

        // Only a boolean true counts as checked; any other value removes the id. The Contains
        // check keeps the list free of duplicates.
        if (args.Value is bool isChecked && isChecked)
        {
            if (!userSelectedNotifications.Value.Contains(notificationId.Value))
            {
                userSelectedNotifications.Value.Add(notificationId.Value);
            }
        }
        else
        {
            userSelectedNotifications.Value.Remove(notificationId.Value);
        }
    }

    public void ShowConfirmDeleteNotificationsDialog()
    {
        if (_dialogService.ConfirmDeleteNotificationsDialog is null)
        {
            throw new InvalidOperationException("Ref to ConfirmDeleteNotificationsDialog is required!");
        }

        // The selection is placed on the shared dialog service only for the duration of the
        // confirm call, and is cleared afterwards.
        _dialogService.UserNotificatieIds = _userNotifications;
        _dialogService.ConfirmDeleteNotifications(true);
        _dialogService.UserNotificatieIds = null;
    }

    private void ToggleNotifications()
    {
        if (!_userNotifications.HasValue)
        {
            return;
        }

        var userNotifications = _userNotifications.Value;

        // Acts as select-all or clear-all. If the selection count equals the page's count, the
        // selection is cleared; otherwise only the missing ids are added, so with 10 on the page
        // and 3 selected, 7 are added.
        if (userNotifications.Value.Count.Equals(_notifications.Count))
        {
            userNotifications.Value.Clear();
            return;
        }

        userNotifications.Value.
           AddRange(
               _notifications.Where(n => !userNotifications.Value.Contains(n.Id.Value))
                   .Select(n => n.Id.Value)
           );
    }


    public void Dispose()
    {
        // Unsubscribing stops the dialog service from invoking refreshes on a disposed page.
        _dialogService.RefreshNotificationAsync -= RefreshNotifications;
        GC.SuppressFinalize(this);
    }
}
