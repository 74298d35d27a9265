/*
 * Reads the old and new file names from a Seq event in Map and renders them into a Dutch sentence
 * about a renamed document.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDocumentFilenameLogEvent : ILogEvent<EventEntity>
{
    public string? OldFileName { get; set; }
    public string? NewFileName { get; set; }

    public static string Message => "{User} heeft de bestandsnaam van document {OldFileName} aangepast naar {NewFileName}.";

    public string GetMessageTemplate(int count, string userName)
    {
        // A null file name concatenates as an empty string, which gives {""} in the text.
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{OldFileName}", "{\"" + OldFileName + "\"}")
            .Replace("{NewFileName}", "{\"" + NewFileName + "\"}");
    }

    public void Map(EventEntity evt)
    {
        // If the property is absent or its value is null, the field is left null.
        NewFileName = evt.Properties.FirstOrDefault(p => p.Name == "NewFileName")?.Value?.ToString();
        OldFileName = evt.Properties.FirstOrDefault(p => p.Name == "OldFileName")?.Value?.ToString();
    }
}
