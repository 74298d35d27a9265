/*
 * Immutable record with an Id and a Name set through init accessors; Name is null until it is
 * given.
 */
namespace Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

public record IdPTenantFilterViewModel
{
    public Guid Id { get; init; }

    public string Name { get; init; } = null!;
}
