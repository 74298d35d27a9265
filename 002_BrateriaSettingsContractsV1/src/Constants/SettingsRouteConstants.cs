namespace Brateria.Settings.Contracts.V1.Constants;
/// <summary>
/// Defines route constants for the Settings API.
/// </summary>
public class SettingsRouteConstants
{
    /// <summary>
    /// Route for the dossier user status masterdata.
    /// </summary>
    public const string MasterdataDossierUserStatus = "api/settings/v1/masterdata/dossieruserstatus";

    public const string MasterdataSubsetUserStatus = "api/settings/v1/masterdata/subsetuserstatus";
    public const string Workflow = "api/settings/v1/workflow";
    /// <summary>
    /// These are relative segments with no leading slash. On an action under a controller routed at
    /// Workflow, the Export segment resolves to api/settings/v1/workflow/export.
    /// </summary>
    public const string WorkflowAnonymize = "anonymize";
    public const string WorkflowExport = "export";
    public const string WorkflowUnpackDocuments = "unpackdocuments";
    public const string WorkflowExportDossier = "exportdossier";
}
