/*
 * Rebuilds a document status change from a Seq event as a Dutch sentence. Map reads the document
 * name and both states, turning each state into its enum description when it can, and
 * GetMessageTemplate puts them into Message.
 */
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Extensions;
using Brateria.Core.Logging.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDocumentStateLogEvent : ILogEvent<EventEntity>
{
    public string? NewDocumentState { get; set; }
    public string? OldDocumentState { get; set; }
    public string? DocumentName { get; set; }

    public static string Message => "{User} heeft de status van document {DocumentName} aangepast van {OldDocumentState} naar {NewDocumentState}.";

    public string GetMessageTemplate(int count, string userName)
    {
        // Unlike the other log events, a null value here is written as plain Unknown, without
        // braces or quotes.
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{DocumentName}", DocumentName != null ? "{\"" + DocumentName + "\"}" : "Unknown")
            .Replace("{OldDocumentState}", OldDocumentState != null ? "{\"" + OldDocumentState + "\"}" : "Unknown")
            .Replace("{NewDocumentState}", NewDocumentState != null ? "{\"" + NewDocumentState + "\"}" : "Unknown");
    }

    public void Map(EventEntity evt)
    {
        DocumentName = evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString();

        try
        {
            // The new state is read from DocumentState, not NewDocumentState. If the property is
            // missing, the chain yields null and the throw sends control to the catch. If ToEnum
            // or GetDescription throws, the same catch runs.
            NewDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "DocumentState")?.Value?.ToString()?.ToEnum<DocumentState>(true).GetDescription()
                               ?? throw new RequiredPropertyIsNullException("newDocumentStateEnum");
        }
        catch (Exception)
        {
            // Reads the same property again, so the field ends up null when the property was
            // absent and holds the raw text when it could not be converted.
            NewDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "DocumentState")?.Value?.ToString();
        }
        
        try
        {
            OldDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "OldDocumentState")?.Value?.ToString()?.ToEnum<DocumentState>(true).GetDescription()
                               ?? throw new RequiredPropertyIsNullException("oldDocumentStateEnum");
        }
        catch (Exception)
        {
            OldDocumentState = evt.Properties.FirstOrDefault(p => p.Name == "OldDocumentState")?.Value?.ToString();
        }
    }
}
