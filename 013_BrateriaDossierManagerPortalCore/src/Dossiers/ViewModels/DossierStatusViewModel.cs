using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public class DossierStatusViewModel
{
	/// <summary>
	/// Id has a setter, so unlike the other required members it can change after construction.
	/// </summary>
	public required Guid Id { get; set; }

	public required bool IsSystem { get; init; }

	/// <summary>
	/// The empty default never applies, since required forces every initializer to set Value.
	/// </summary>
	public required string Value { get; init; } = "";

	public required bool IsActive { get; init; }

	public required Guid Key { get; init; }

	public required DisplayType DisplayType { get; init; }

	public required bool WithDate { get; init; }

	public required bool IsRemovable { get; init; }
}
