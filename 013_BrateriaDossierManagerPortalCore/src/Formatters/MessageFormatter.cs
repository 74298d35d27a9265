/*
 * Turns plain message text into HTML markup for rendering. Literal text is HTML-encoded, and only
 * recognised tokens become tags. Notifications use #d{…}, #b{…} and #i{…} tokens found by a regex.
 * Comments use @{…} mentions found by a manual scan.
 */
using Microsoft.AspNetCore.Components;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

namespace Brateria.DossierManager.Portal.Core.Formatters;

public static class MessageFormatter
{
    /// <summary>
    /// The value group stops at the first closing brace, so a value cannot contain '}' and may be
    /// empty.
    /// </summary>
    private static readonly Regex _notificationToken = new Regex(@"#(?<t>[dbi])\{(?<v>[^}]*)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static MarkupString NotificationToMarkupMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return new MarkupString(string.Empty);
        }

        HtmlEncoder encoder = HtmlEncoder.Default;
        StringBuilder sb = new StringBuilder(message.Length + 64);
        int index = 0;

        foreach (Match match in _notificationToken.Matches(message))
        {
            // Appends the encoded text between the previous token and this one. index always
            // points just past the last consumed token.
            if (match.Index > index)
            {
                sb.Append(encoder.Encode(message.Substring(index, match.Index - index)));
            }

            string type = match.Groups["t"].Value;
            string value = match.Groups["v"].Value;

            if (type == "d")
            {
                // Only 1 to 10 digits become a link, which is why the value goes into the href
                // unencoded. #d{42} becomes <a class="mention"
                // href="/dossier/42/documents">#42</a>, while #d{4a} is emitted as encoded literal
                // text.
                if (Regex.IsMatch(value, @"^\d{1,10}$"))
                {
                    sb.Append(@"<a class=""mention"" href=""/dossier/");
                    sb.Append(value);
                    sb.Append(@"/documents"">#");
                    sb.Append(value);
                    sb.Append("</a>");
                }
                else
                {
                    sb.Append(encoder.Encode(match.Value));
                }
            }
            else if (type == "b")
            {
                sb.Append("<strong>");
                sb.Append(encoder.Encode(value));
                sb.Append("</strong>");
            }
            else if (type == "i")
            {
                sb.Append("<em>");
                sb.Append(encoder.Encode(value));
                sb.Append("</em>");
            }

            index = match.Index + match.Length;
        }

        if (index < message.Length)
        {
            sb.Append(encoder.Encode(message.Substring(index)));
        }

        return new MarkupString(sb.ToString());
    }

    public static MarkupString CommentToMarkupMessage(string message)
    {
        // Unlike notifications, whitespace-only input is not short-circuited and is encoded as
        // ordinary text.
        if (string.IsNullOrEmpty(message))
        {
            return new MarkupString(string.Empty);
        }

        HtmlEncoder encoder = HtmlEncoder.Default;
        StringBuilder sb = new StringBuilder(message.Length + 32);

        int i = 0;
        while (i < message.Length)
        {
            int open = message.IndexOf("@{", i, StringComparison.Ordinal);
            if (open < 0)
            {
                sb.Append(encoder.Encode(message.AsSpan(i).ToString()));
                break;
            }

            if (open > i)
            {
                sb.Append(encoder.Encode(message.AsSpan(i, open - i).ToString()));
            }

            int payloadStart = open + 2; // after '@{'
            int close = message.IndexOf('}', payloadStart);
            if (close < 0)
            {
                // No closing brace, emit the rest encoded and stop parsing
                sb.Append(encoder.Encode(message.AsSpan(open).ToString()));
                break;
            }

            // Everything up to the first '}' is the mention name, including an empty name or
            // another '@{'. "Hi @{Ann}" gives Hi <span class="mention">@Ann</span>.
            ReadOnlySpan<char> inner = message.AsSpan(payloadStart, close - payloadStart);
            sb.Append(@"<span class=""mention"">@");
            sb.Append(encoder.Encode(inner.ToString()));
            sb.Append("</span>");

            i = close + 1;
        }

        return new MarkupString(sb.ToString());
    }
}
