// Stand-in for a Seq log server: splits a message template into text and property tokens; not the vendor's code.
using System.Text;

namespace SeqServer;

public sealed record TemplateToken(string Text, string? PropertyName, string? Format);

public static class MessageTemplateParser
{
    /// <summary>
    /// "{{" and "}}" are literal braces; "{Name}", "{@Name}", "{$Name}", "{Name,align}", "{Name:format}" are
    /// property tokens. An unclosed or malformed hole stays text.
    /// </summary>
    public static List<TemplateToken> Parse(string template)
    {
        var tokens = new List<TemplateToken>();
        var text = new StringBuilder();
        var i = 0;
        while (i < template.Length)
        {
            var ch = template[i];
            if (ch == '{' && i + 1 < template.Length && template[i + 1] == '{')
            {
                text.Append('{');
                i += 2;
                continue;
            }
            if (ch == '}' && i + 1 < template.Length && template[i + 1] == '}')
            {
                text.Append('}');
                i += 2;
                continue;
            }
            if (ch == '{')
            {
                var close = template.IndexOf('}', i + 1);
                var raw = close < 0 ? null : template.Substring(i, close - i + 1);
                var hole = raw == null ? null : ParseHole(raw);
                if (hole != null)
                {
                    if (text.Length > 0)
                    {
                        tokens.Add(new TemplateToken(text.ToString(), null, null));
                        text.Clear();
                    }
                    tokens.Add(hole);
                    i = close + 1;
                    continue;
                }
            }
            text.Append(ch);
            i++;
        }
        if (text.Length > 0)
        {
            tokens.Add(new TemplateToken(text.ToString(), null, null));
        }
        return tokens;
    }

    private static TemplateToken? ParseHole(string raw)
    {
        var inner = raw[1..^1];
        if (inner.Length > 0 && (inner[0] == '@' || inner[0] == '$'))
        {
            inner = inner[1..];
        }
        string? format = null;
        var colon = inner.IndexOf(':');
        if (colon >= 0)
        {
            format = inner[(colon + 1)..];
            inner = inner[..colon];
        }
        // Anything after the comma is dropped unchecked here, while Serilog's template parser
        // accepts only a whole-number alignment, optionally negative, and otherwise leaves the
        // hole as text.
        var comma = inner.IndexOf(',');
        if (comma >= 0)
        {
            inner = inner[..comma];
        }
        if (inner.Length == 0 || !inner.All(c => char.IsLetterOrDigit(c) || c == '_'))
        {
            return null;
        }
        return new TemplateToken(raw, inner, format);
    }
}
