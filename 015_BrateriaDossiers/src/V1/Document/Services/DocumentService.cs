/*
 * Applies field updates to a document entity in memory and converts tags between array form and
 * the stored TagsRaw string; nothing here saves the document. Incoming refusal grounds and tags
 * are pipe-separated, while stored tags are framed by the <|> delimiter. Each update method has
 * its own null rule: some keep the current value on null, others overwrite it with null.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using DocumentState = Brateria.Dossiers.Domain.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Services;


[ScopedLifetime]
public class DocumentService : IDocumentService
{
    public void UpdateDocumentMetadata(
        Domain.Entities.Document document,
        DateTime? creationDate,
        DateTime? dateLastModified,
        string originalFileCreateBy)
    {
        document.OriginalFileCreationDate = creationDate ?? document.OriginalFileCreationDate;
        document.OriginalFileLastModifiedDate = dateLastModified ?? document.OriginalFileLastModifiedDate;
        document.OriginalFileCreatedBy = originalFileCreateBy ?? document.OriginalFileCreatedBy;
    }

    public void UpdateManualValidationReadyData(
        Domain.Entities.Document document,
        string refusalGrounds,
        string tags,
        int? pageCountStart,
        DateTime? creationDate,
        DateTime? dateLastModified,
        string originalFileCreateBy)
    {
        // Unlike the fields below, a null argument clears RefusalGrounds, and null tags become an
        // empty TagsRaw string; tags "a|b" are stored as "<|>a<|>b<|>".
        document.RefusalGrounds = refusalGrounds?.Split("|");
        document.TagsRaw = ConvertTags(tags?.Split("|") ?? []);
        document.PageCountStart = pageCountStart ?? document.PageCountStart;
        // The end page is filled from the start page only when no end page exists yet:
        // PageCountEnd null and pageCountStart 5 gives 5, while an existing end page stays.
        document.PageCountEnd ??= pageCountStart;
        document.OriginalFileCreationDate = creationDate ?? document.OriginalFileCreationDate;
        document.OriginalFileLastModifiedDate = dateLastModified ?? document.OriginalFileLastModifiedDate;
        document.OriginalFileCreatedBy = originalFileCreateBy ?? document.OriginalFileCreatedBy;
    }

    public void UpdateDocumentProcessedData(
        Domain.Entities.Document document, 
        string refusalGrounds,
        string tags, 
        int? pageCountEnd, 
        bool? isPublic, 
        string comment,
        string fileName)
    {
        // Every field here except FileName is overwritten, so a null IsPublic, PageCountEnd or
        // Comment clears the stored value.
        document.RefusalGrounds = refusalGrounds?.Split("|");
        document.TagsRaw = ConvertTags(tags?.Split("|") ?? []);
        document.IsPublic = isPublic;
        document.PageCountEnd = pageCountEnd;
        document.Comment = comment;
        if (fileName != null) {
            document.FileName = fileName;
        }
    }

    public void UpdateDocumentData(
        Domain.Entities.Document document,
        string fileName,
        string comment,
        string documentTags,
        string systemNote)
    {
        if (fileName != null)
        {
            document.FileName = fileName;
        }
        if (comment != null)
        {
            document.Comment = comment;
        }
        // Null tags keep the document's current Tags, encoded again; an empty string sets TagsRaw
        // to null; otherwise the pipe list is split, so "x|y" becomes ["x","y"].
        var tags = documentTags == null ? document.Tags : (documentTags.Length == 0 ? null : documentTags.Split("|"));
        document.TagsRaw = tags is null ? null : ConvertTags(tags);
        if (systemNote != null)
        {
            document.SystemNote = systemNote;
        }
    }

    public void UpdateRemovalData(
        Domain.Entities.Document document,
        string commentFromRemoving,
        string refusalGroundsFromRemoving)
    {
        document.CommentFromRemoving = commentFromRemoving ?? document.CommentFromRemoving;
        document.RefusalGroundsFromRemoving = refusalGroundsFromRemoving ?? document.RefusalGroundsFromRemoving;
    }

    public void ResetProcessData(Domain.Entities.Document document)
    {
        document.ProcessId = null;
        document.ManualValidationUrl = null;
    }

    /// <summary>
    /// An empty array gives an empty string rather than a lone delimiter; otherwise each tag is
    /// framed on both sides, so ["a"] becomes "&lt;|&gt;a&lt;|&gt;".
    /// </summary>
    public string ConvertTags(string[] tags)
    {
        if (tags.Length == 0)
            return "";

        var joinedTags = string.Join("<|>", tags);
        return $"<|>{joinedTags}<|>";
    }

    public string[] ConvertTags(string tags)
    {
        // Reverses the array overload: "<|>a<|>b<|>" splits into ["a","b"], empty pieces left by
        // the outer delimiters or by empty tags are dropped, and null gives an empty array.
        return tags?.Split("<|>", StringSplitOptions.RemoveEmptyEntries) ?? [];
    }

}
