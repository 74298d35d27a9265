using Brateria.DossierManager.Portal.Core.Extensions;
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

	/// <summary>
	/// The status as its badge shows it: the text is Value, the colour is that of the display type
	/// read as a DossierStateDisplayTypes member, as the status dialog picks it.
	/// </summary>
	public string Name => Value;

	public string Colour => ((DossierStateDisplayTypes)(int)DisplayType).GetColorAttribute();
}
