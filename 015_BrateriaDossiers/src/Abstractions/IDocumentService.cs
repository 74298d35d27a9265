/*
 * Synchronous contract for writing groups of fields onto a Document. Each method returns void, so
 * its changes land on the passed document itself. Each method takes the document plus the values
 * for one step: metadata, readiness for manual validation, processing results, general data or
 * removal data. ResetProcessData takes only the document. Tags pass through these methods as one
 * string, and the two ConvertTags overloads convert between a string array and that single string.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentService
{
    void UpdateDocumentMetadata(
        Document document,
        DateTime? creationDate, DateTime? dateLastModified,
        string originalFileCreateBy);

    void UpdateManualValidationReadyData(
        Document document,
        string refusalGrounds,
        string tags,
        int? pageCountStart,
        DateTime? creationDate, DateTime? dateLastModified,
        string originalFileCreateBy);

    void ResetProcessData(Document document);

    void UpdateDocumentProcessedData(
        Document document,
        string refusalGrounds,
        string tags,
        int? pageCountEnd,
        bool? isPublic,
        string comment,
        string fileName);

    void UpdateDocumentData(
        Document document,
        string fileName,
        string comment,
        string documentTags,
        string systemNote);

    void UpdateRemovalData(
        Document document,
        string commentFromRemoving,
        string refusalGroundsFromRemoving);

    string ConvertTags(string[] tags);
    string[] ConvertTags(string tags);
}
