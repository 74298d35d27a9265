/*
 * Flags, all true by default, that choose which dossier management information sections are
 * included.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;

public sealed class DossierManagementInformationOptions
{
    public bool IncludeThroughput { get; set; } = true;
    public bool IncludePageCounts { get; set; } = true;
    public bool IncludeDocumentCounts { get; set; } = true;
    public bool IncludeInvolvedUsers { get; set; } = true;
}
