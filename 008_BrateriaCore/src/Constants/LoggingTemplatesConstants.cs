/*
 * Collects message templates for log entries about dossiers, documents, subsets and exports. Each
 * starts with a [DossierId=...] tag and names its values in braces, so a structured logger can
 * bind arguments in order and keep them as named properties. Changing a placeholder name changes
 * the property name that log queries see.
 */
namespace Brateria.Core.Constants;

public static class LoggingTemplatesConstants
{
  /// <summary>
  /// Takes a dossier id and a single document id, in that order; the document-list templates below
  /// take DocumentIds instead.
  /// </summary>
  public const string CreateDocumentTemplate = "[DossierId={DossierId}] Succesfully created document with id: {DocumentId}.";

  public const string DeleteDocumentsTemplate = "[DossierId={DossierId}] Successfully deleted documents with ids {DocumentIds}";

  public const string UpdateDocumentCommentTemplate = "[DossierId={DossierId}] Succesfully updated document comment for document {DocumentName} with Id {DocumentId} from {OldComment} to {NewComment}.";

  /// <summary>
  /// Its first placeholder is named DossiersId, unlike the other templates, so the structured
  /// property from this entry carries that name.
  /// </summary>
  public const string UpdateDocumentFilenameTemplate = "[DossierId={DossiersId}] Successfully updated document filename for document {OldFileName} with Id {DocumentId} to {NewFileName}";

  public const string UpdateDocumentStateTemplate = "[DossierId={DossierId}] Succesfully updated document state to {DocumentState} from {OldDocumentState} for document {DocumentName} with id {DocumentId}.";

  public const string AddUsersToDossierTemplate = "[DossierId={DossierId}] Successfully added users with ids: {AddedUserNames} to dossier.";

  public const string RemoveUsersFromDossierTemplate = "[DossierId={DossierId}] Successfully removed users with ids: {RemovedUserNames} from dossier.";

  /// <summary>
  /// There are two deduplication outcomes: this one is for no matches, and the next adds
  /// DuplicateIds for the matches found.
  /// </summary>
  public const string DeduplicateSuccessNoDuplicatesTemplate = "[DossierId={DossierId}] Sucessfully deduplicated document with id: {DocumentId}, no duplicates found.";

  public const string DeduplicateSuccessDuplicatesTemplate = "[DossierId={DossierId}] Sucessfully deduplicated document with id: {DocumentId}, duplicates found: {DuplicateIds}.";

  public const string CreateSubsetTemplate = "[DossierId={DossierId}] Successfully created subset {SubsetName} with Id: {SubsetId}";

  public const string DeleteSubsetTemplate = "[DossierId={DossierId}] Successfully deleted subset {SubsetName} with Id: {SubsetId}";

  public const string RemoveFromSubsetTemplate = "[DossierId={DossierId}] Successfully removed documents from subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}";

  public const string AddDocumentToSubsetTemplate = "[DossierId={DossierId}] Successfully uploaded document {DocumentName} with Id {DocumentId} to subset {SubsetName} with Id {SubsetId}. ";

  public const string AddDocumentsToSubsetTemplate = "[DossierId={DossierId}] Successfully added documents to subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}";

  public const string UpdateSubsetNameTemplate = "[DossierId={DossierId}] Successfully updated the name of subset with Id {SubsetId} from {OldSubsetName} to {NewSubsetName}.";

  public const string UpdateSubsetStateTemplate = "[DossierId={DossierId}] Successfully updated the state of subset {SubsetName} with Id {SubsetId} from {OldSubsetState} to {NewSubsetState}.";

  public const string UpdateSubsetCommentTemplate = "[DossierId={DossierId}] Successfully updated the comment of subset {SubsetName} with Id {SubsetId} from {OldSubsetComment} to {NewSubsetComment}.";

  /// <summary>
  /// Creation and removal entries take the dossier id as their only argument.
  /// </summary>
  public const string CreateDossierTemplate = "[DossierId={DossierId}] New dossier created.";

  public const string RemoveDossierTemplate = "[DossierId={DossierId}] Marked dossier as removed.";

  public const string CreateExportTemplate = "[DossierId={DossierId}] Successfully created export.";

  public const string CreateExportFullTemplate = "[DossierId={DossierId}] Successfully created export of the entire Dossier.";

  public const string ChangeApplicantnameTemplate = "[DossierId={DossierId}] Dossier applicant name updated from {OldApplicantName} to {NewApplicantName}.";

  public const string UpdateDossierDeadlineTemplate = "[DossierId={DossierId}] Deadline updated from {OldDossierDate} to {NewDossierDate}.";

  public const string UpdateDossierNameTemplate = "[DossierId={DossierId}] Dossier name updated from {OldDossierName} to {NewDossierName}.";

  /// <summary>
  /// The next template adds a Date placeholder as a fourth value, so callers pass four arguments to
  /// it instead of three.
  /// </summary>
  public const string UpdateDossierStateTemplate = "[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState}.";

  public const string UpdateDossierStateWithDateTemplate = "[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState} with enddate {Date}.";

  /// <summary>
  /// Returns a fresh list on every access, because the expression body rebuilds the collection each
  /// time, so callers may modify it without affecting others. It holds four of the templates above:
  /// three carry DocumentIds, and CreateDocumentTemplate carries a single DocumentId.
  /// </summary>
  public static List<string> GroupedLogs => [
    AddDocumentsToSubsetTemplate,
    CreateDocumentTemplate,
    DeleteDocumentsTemplate,
    RemoveFromSubsetTemplate
    ];
  }
