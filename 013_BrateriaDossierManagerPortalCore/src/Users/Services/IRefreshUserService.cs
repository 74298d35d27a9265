/*
 * Pairs a refresh request method with an event that listeners can subscribe to.
 */
namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface IRefreshUserService
{
    event Action? UserRefreshRequested;

    void RequestUserRefresh();
}
