/*
 * Turns a logged document-comment change back into a readable Dutch sentence. Map copies the
 * DocumentName, OldComment and NewComment properties from a Seq event, and GetMessageTemplate then
 * fills them into Message.
 */
using Brateria.Core.Logging.Abstractions;
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.SeqLogEvents;

public class UpdateDocumentCommentLogEvent : ILogEvent<EventEntity>
{
    public string? OldComment { get; set; }
    public string? NewComment { get; set; }
    public string? DocumentName { get; set; }

    public static string Message => "{User} heeft de Notitie van document {DocumentName} aangepast van {OldComment} naar {NewComment}.";

    public string GetMessageTemplate(int count, string userName)
    {
        // The user name goes inside bare braces and every other value inside braces with quotes,
        // so a null value still shows up, as {""}, rather than vanishing from the text.
        return Message.Replace("{User}", $"{{{userName}}}")
            .Replace("{DocumentName}", "{\"" + DocumentName + "\"}")
            .Replace("{OldComment}", "{\"" + OldComment + "\"}")
            .Replace("{NewComment}", "{\"" + NewComment + "\"}");
    }

    public void Map(EventEntity evt)
    {
        DocumentName = evt.Properties.FirstOrDefault(p => p.Name == "DocumentName")?.Value?.ToString();
        OldComment = evt.Properties.FirstOrDefault(p => p.Name == "OldComment")?.Value?.ToString();
        NewComment = evt.Properties.FirstOrDefault(p => p.Name == "NewComment")?.Value?.ToString();
    }
}
