/*
 * Collects the dossier manager's route strings. Each resource gets a full path under
 * api/dossiermanager/v1. The other entries are short segments without that prefix, so they only
 * form a full route when joined to a base path.
 */
namespace Brateria.DossierManager.Contracts.V1.Constants;

public class DossierManagerRouteConstants
{
    public const string User = "api/dossiermanager/v1/user";
    public const string Tenant = "api/dossiermanager/v1/tenant";
    public const string Group = "api/dossiermanager/v1/group";
    public const string Dossier = "api/dossiermanager/v1/dossier";
    /// <summary>
    /// These export segments are relative. DossierExportById uses a guid route constraint, so a
    /// request whose exportId is not a GUID does not match that template.
    /// </summary>
    public const string DossierExport = "export";
    public const string DossierExportById = "export/{exportId:guid}";
    public const string DossierExportPrepare = "export/prepare";
    public const string DossierExportDownload = "export/download";
    public const string DossierExportDownloadPart = "export/download/part";
    public const string DossierExportExternal = "export/external";

    public const string ExternalSystem = "external";

    /// <summary>
    /// The segments from CreateOrUpdateDocumentFile to DocumentChildDocument are unprefixed
    /// relative parts.
    /// </summary>
    public const string Document = "api/dossiermanager/v1/document";
    public const string CreateOrUpdateDocumentFile = "file";
    public const string DocumentValidateDocuments = "Validate";
    public const string DocumentReValidateDocuments = "ReValidate";
    public const string RedirectToValidationFailed = "RedirectToValidationFailed";
    public const string DeleteDocument = "Delete";
    public const string DocumentActivities = "activities";
    public const string DocumentGetDocumentFile = "GetFile";
    public const string DocumentAnonymizeDocument = "Anonymize";
    public const string DocumentChildDocument = "Child";
    
    public const string Setting = "api/dossiermanager/v1/setting";

    public const string WorkflowAnonymize = "WorkflowAnomymize";

    /// <summary>
    /// These are relative segments for the user manual and the what's-new content.
    /// </summary>
    public const string UserManualRoute = "manual";
    public const string WhatsNewRoute = "whatsnew";
}
