/*
 * Factory contract that creates an IIdPIdProvider for callers to query.
 */
namespace Brateria.Users.Providers;

internal interface IIdPIdProviderFactory
{
    IIdPIdProvider CreateProvider();
}
