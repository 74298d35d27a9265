/*
 * Holds the string constants for the dossiers API routes, grouped by controller under the headings
 * below. Each group opens with a full prefix starting with api/dossiers/v1/, followed by the
 * single path segments for that group's actions. A segment has no slash and carries no group in
 * its value. The same segment text recurs across groups, so a segment names an action only
 * together with the group constant above it. The user, document comment and export file name
 * setting groups have a prefix but no segments here.
 */
namespace Brateria.Dossiers.Contracts.V1.Constants;

/// <summary>
/// Every member is a public const string, so the compiler copies each value into any assembly that
/// reads it. After a value changes, every assembly that uses it must be rebuilt to see the new
/// text.
/// </summary>
public class DossiersRouteConstants
{
    // Route groups.
    public const string Dossier = "api/dossiers/v1/dossier";
    
    // Dossier controller.
    public const string DossierGetById = "GetById";
    public const string DossierGetByCaseId = "GetByCaseId";
    public const string DossierGetOwner = "Owner";
    public const string DossierGetAll = "GetAll";
    public const string DossierGetThroughputDetails = "ThroughputDetails";
    public const string DossierGetManagementInformationDetails = "ManagementInformationDetails";
    public const string DossierUpdateName = "Name";
    public const string DossierUpdateApplicantName = "ApplicantName";
    public const string DossierUpdateDeadline = "Deadline";
    public const string DossierUpdateUserStatus = "UserStatus";
    public const string DossierGetInventory = "Inventory";
    public const string DossierAssignTo = "AssignTo";
    public const string DossierMarkAsRemoved = "MarkRemoved";
    
    public const string DossierIndexDocuments = "IndexDocuments";
    
    public const string DossierCompareDocuments = "Compare";
    public const string DossierDeduplicate = "Deduplicate";
    /// <summary>
    /// This constant and the two below sit in the dossier group even though CompareJobState has no
    /// Dossier prefix. A constant's group is set by its place under a heading, not by its name.
    /// </summary>
    public const string CompareJobState = "CompareJob";
    public const string DossierInventortyConfig = "config";
    public const string DossierSaveInventortyConfig = "saveConfig";
    
    // Document controller.
    public const string Document = "api/dossiers/v1/document";
    /// <summary>
    /// GetById is also the value of DossierGetById and SubsetGetById; the three differ only by the
    /// prefix they are used with.
    /// </summary>
    public const string DocumentGetById = "GetById";
    public const string DocumentGetByDossierId = "GetByDossierId";
    public const string DocumentGetBySubsetId = "GetBySubsetId";
    public const string DocumentGetUsedTagsByDossierId = "GetUsedTagsByDossierId";
    public const string DocumentUpdateComment = "Comment";
    public const string DocumentRecoverFaulty = "Recover";
    public const string DocumentRecoverAndProcessFaulty = "RecoverAndProcess";
    public const string DocumentUpdateFileName = "FileName";
    public const string DocumentUpdateTags = "Tags";
    public const string DocumentUpdateState = "State";
    public const string DocumentUpdateMetadata = "Metadata";
    public const string DocumentToggleLock = "Lock";
    public const string DocumentGetHierarchyByIds = "GetHierarchyByIds";
    public const string DocumentGetOriginalHierarchyById = "GetOriginalHierarchyById";
    public const string DocumentGetHaveValidState = "HaveValidState";
    public const string DocumentGetFaultyDocuments = "Faulty";
    public const string DocumentGetMonitorDocuments = "monitorDocuments";
    public const string DocumentGetMonitorFilters = "monitorFilters";
    public const string DocumentCompareToIndex = "CompareDocument";
    public const string DocumentGetMLTResults = "Similars";
    /// <summary>
    /// MoveDocuments, MarkDocumentsRemoved, RestoreDocuments and DeduplicateDocument belong to the
    /// document group despite lacking the Document prefix. Remove here differs from the dossier
    /// group's MarkRemoved.
    /// </summary>
    public const string MoveDocuments = "Move";
    public const string MarkDocumentsRemoved = "Remove";
    public const string RestoreDocuments = "Restore";
    /// <summary>
    /// Equal to DossierDeduplicate, so a comparison of segment strings alone cannot tell the two
    /// apart.
    /// </summary>
    public const string DeduplicateDocument = "Deduplicate";
    public const string DocumentGetDuplicates = "Duplicates";
    public const string DocumentFinalizeTransaction = "FinalizeTransaction";
    
    // File controller.
    public const string File = "api/dossiers/v1/file";
    public const string FileGetByDocumentIdAndFileType = "GetByDocumentIdAndFileType";
    
    // Subset controller.
    public const string Subset = "api/dossiers/v1/subset";
    public const string SubsetGetById = "GetById";
    public const string SubsetGetByDossierId = "GetByDossierId";
    public const string SubsetGetUsedTagsByDossierId = "GetUsedTagsByDossierId";
    public const string SubsetUpdateName = "Name";
    public const string SubsetUpdateComment = "Comment";
    public const string SubsetUpdateTags = "Tags";
    public const string SubsetUpdateUserStatus = "UserStatus";
    
    public const string SubsetAddDocuments = "AddDocuments";
    
    public const string SubsetRemoveDocuments = "RemoveDocuments";
    
    public const string SubsetDeleteSubset = "Delete";
    
    // User Controller
    public const string User = "api/dossiers/v1/user";
    
    // Metric Controller
    public const string Metric = "api/dossiers/v1/metric";
    
    public const string MetricSetMetric = "setMetric";
    /// <summary>
    /// This line declares two constants, MetricGetMetric and MetricGetCurrentMetric, both segments
    /// of the metric group.
    /// </summary>
    public const string MetricGetMetric = "getMetric";public const string MetricGetCurrentMetric = "getCurrentMetric";

    // Functional logging
    public const string FunctionalLogging = "api/dossiers/v1/logging";
    public const string FunctionalLoggingGetLogs = "getLogs";
    
    // Email
    public const string Email = "api/dossiers/v1/email";
    public const string EmailGetEmails = "getEmails";
    
    // System Group
    public const string Group = "api/dossiers/v1/group";
    public const string GroupAddToDossier = "AddToDossier";
    public const string GroupGetAllForDossier = "GetAllForDossier";
    
    // Document comment
    public const string DocumentComment = "api/dossiers/v1/DocumentComment";
    
    // Export file name setting
    public const string ExportFileNameSetting = "api/dossiers/v1/ExportFileNameSetting";
}
