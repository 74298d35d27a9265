using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Represents the export file name setting view model
/// </summary>
public class ExportFileNameSettingViewModel
{
	/// <summary>
	/// Gets or sets the collection of file name parts that will be used to form the export file name
	/// </summary>
	public FileNameParts FileNameParts { get; set; }

	/// <summary>
	/// Gets or sets the separator used to join file name parts
	/// </summary>
	public FileNameSeparator Separator { get; set; } 

	/// <summary>
	/// Gets or sets an optional prefix that will be prepended to the generated file name
	/// </summary>
	public string? Prefix { get; set; } 

	/// <summary>
	/// Gets or sets an optional suffix that will be appended to the generated file name
	/// </summary>
	public string? Suffix { get; set; } 
}
