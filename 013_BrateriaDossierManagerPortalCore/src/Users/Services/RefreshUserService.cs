using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

/// <inheritdoc cref="IRefreshUserService"/>
[ScopedLifetime]
public class RefreshUserService : IRefreshUserService
{
    /// <summary>
    /// Adds a notifier that the user has been changed with a call to the refresh method
    /// </summary>
    public event Action? UserRefreshRequested;

    /// <summary>
    /// Calls all events on the current user refresh action
    /// </summary>
    public void RequestUserRefresh()
    {
        // The null-conditional invoke makes a request with no subscribers a no-op. Handlers run
        // synchronously on the caller's thread.
        UserRefreshRequested?.Invoke();
    }
}
