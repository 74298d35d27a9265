/*
 * Immutable record carrying a Guid identifier and a name, settable only during initialization.
 */
using System;

namespace Brateria.DossierManager.Portal.Core.Monitor.Creators;

public sealed record IdPTenantFilterViewModelCreatorSource
{
	public Guid Id { get; init; }

	public string Name { get; init; }
}
