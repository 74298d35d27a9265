/*
 * Turns raw Seq events into typed log event objects by matching the event's message template text
 * to a class. A caller passes the template text to CreateLogEvent, gets back a fresh
 * ILogEvent<EventEntity>, and then calls Map on it with the raw event. A group of such objects
 * later renders one sentence through GetMessageTemplate, with counts summed from Count. The lookup
 * only works if the logged template text matches a dictionary key character for character, so
 * changing a template's wording where the event is written means changing the key here too.
 */
using Brateria.Core.Logging.Abstractions;
using Brateria.Core.Logging.SeqLogEvents;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.Common
{
    /// <summary>
    /// Keys are compared with the dictionary's default ordinal, case-sensitive comparer, so
    /// spacing, punctuation and spelling all count. Keys must stay unique: a duplicate key makes
    /// the collection initializer throw when the class is first used.
    /// </summary>
    public static class SeqLogEventFactory
    {
        // Define the templates and their respective types.
        private static Dictionary<string, Type> Templates { get; } = new()
        {
            { "[DossierId={DossierId}] Succesfully created document with id: {DocumentId}.", typeof(DocumentCreatedLogEvent) },
            { "[DossierId={DossierId}] Successfully deleted documents with ids {DocumentIds}", typeof(DocumentDeletedLogEvent) },
            { "[DossierId={DossierId}] Succesfully updated document comment for document {DocumentName} with Id {DocumentId} from {OldComment} to {NewComment}.", typeof(UpdateDocumentCommentLogEvent) },
            { "[DossierId={DossiersId}] Successfully updated document filename for document {OldFileName} with Id {DocumentId} to {NewFileName}", typeof(UpdateDocumentFilenameLogEvent) },
            { "[DossierId={DossierId}] Succesfully updated document state to {DocumentState} from {OldDocumentState} for document {DocumentName} with id {DocumentId}.", typeof(UpdateDocumentStateLogEvent) },
            { "[DossierId={DossierId}] Successfully added users with ids: {AddedUserNames} to dossier.", typeof(AddUsersToDossierLogEvent) },
            { "[DossierId={DossierId}] Successfully removed users with ids: {RemovedUserNames} from dossier.", typeof(RemoveUsersFromDossierLogEvent) },
            { "[DossierId={DossierId}] Successfully created subset {SubsetName} with Id: {SubsetId}", typeof(CreatedSubsetLogEvent) },
            { "[DossierId={DossierId}] Successfully deleted subset {SubsetName} with Id: {SubsetId}", typeof(DeletedSubsetLogEvent) },
            { "[DossierId={DossierId}] Successfully removed documents from subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}", typeof(RemovedFromSubsetLogEvent) },
            { "[DossierId={DossierId}] Successfully added documents to subset {SubsetName} with Id {SubsetId}. Document Id's: {DocumentIds}", typeof(AddedToSubsetLogEvent) },
            { "[DossierId={DossierId}] Successfully updated the name of subset with Id {SubsetId} from {OldSubsetName} to {NewSubsetName}.", typeof(UpdatedSubsetNameLogEvent) },
            { "[DossierId={DossierId}] Successfully updated the state of subset {SubsetName} with Id {SubsetId} from {OldSubsetState} to {NewSubsetState}.", typeof(UpdatedSubsetStateLogEvent) },
            { "[DossierId={DossierId}] Successfully updated the comment of subset {SubsetName} with Id {SubsetId} from {OldSubsetComment} to {NewSubsetComment}.", typeof(UpdatedSubsetCommentLogEvent) },
            { "[DossierId={DossierId}] New dossier created.", typeof(CreateDossierLogEvent) },
            { "[DossierId={DossierId}] Marked dossier as removed.", typeof(DeletedDossierLogEvent) },
            { "[DossierId={DossierId}] Successfully created export.", typeof(CreatedExportLogEvent) },
            { "[DossierId={DossierId}] Successfully created export of the entire Dossier.", typeof(CreatedFullExportLogEvent) },
            { "[DossierId={DossierId}] Dossier applicant name updated from {OldApplicantName} to {NewApplicantName}.", typeof(UpdateDossierApplicantNameLogEvent) },
            { "[DossierId={DossierId}] Deadline updated from {OldDossierDate} to {NewDossierDate}.", typeof(UpdateDossierDeadlineLogEvent) },
            { "[DossierId={DossierId}] Dossier name updated from {OldDossierName} to {NewDossierName}.", typeof(UpdateDossierNameLogEvent) },
            { "[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState}.", typeof(UpdateDossierStateLogEvent) },
            { "[DossierId={DossierId}] Dossier status updated from {OldDossierState} to {NewDossierState} with enddate {Date}.", typeof(UpdateDossierStateDeadlineLogEvent) }
        };
        /// <summary>
        /// The parameter is matched against the full template text, not a short type name. Each
        /// call builds a new instance through Activator.CreateInstance, so every mapped class needs
        /// a public parameterless constructor, and no state from Map is shared between events. An
        /// unknown template leaves type null and the method returns null; callers must handle that
        /// before calling Map.
        /// </summary>
        public static ILogEvent<EventEntity>? CreateLogEvent(string logEventType)
        {
            // Fetch the type for the given log event type from the Templates dictionary.
            Templates.TryGetValue(logEventType, out var type);

            // If the fetched type is valid and implements ILogEvent, create and return an instance of it.
            if (type != null && Activator.CreateInstance(type) is ILogEvent<EventEntity> logEventInstance)
            {
                // Returned unmapped; the caller is expected to call Map with the raw event before
                // asking for a message.
                return logEventInstance;
            }

            // If the type is not valid or if the created instance doesn't implement ILogEvent, return null.
            return null;
        }
    }
}
