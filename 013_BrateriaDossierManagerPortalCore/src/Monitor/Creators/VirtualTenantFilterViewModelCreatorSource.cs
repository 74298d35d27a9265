/*
 * Immutable input record whose Id and Name the creator copies into the view model.
 */
using System;

namespace Brateria.DossierManager.Portal.Core.Monitor.Creators;

public sealed record VirtualTenantFilterViewModelCreatorSource
{
	public Guid Id { get; init; }

	public string Name { get; init; }
}
