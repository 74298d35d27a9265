// Stand-in for a Seq log server: parses and evaluates the filter expressions this project sends
// (e.g. "Application = 'x' AND DossierId=5 AND @Timestamp >= DateTime('...')"); not the vendor's code.
// Supported: and/or/not, parentheses, = == <> != < <= > >=, 'strings' ('' escapes a quote), numbers,
// true/false/null, property names (dotted paths into structured values), the built-ins @Timestamp,
// @Level, @Message, @MessageTemplate, @Exception, @EventType, @Id, and the functions DateTime('...'),
// Has(x), IsDefined(x), Contains/StartsWith/EndsWith(text, part). Timestamps compare as UTC ticks.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SeqServer;

/// <summary>Undefined marks a missing property; comparisons with it are false.</summary>
public sealed class Undefined
{
    public static readonly Undefined Value = new();
}

public abstract class FilterExpression
{
    public abstract object? Evaluate(StoredEvent evt);

    public bool IsMatch(StoredEvent evt) => Evaluate(evt) is true;
}

internal sealed class ConstantExpression(object? value) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt) => value;
}

internal sealed class PropertyExpression(string[] path) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt)
    {
        var root = path[0];
        // Seq has further built-ins such as @Properties that get no special case here: they fall
        // through to the plain property lookup and so come out Undefined unless an event carries a
        // property of exactly that name.
        object? value = root switch
        {
            "@Timestamp" => (decimal)evt.Timestamp.UtcTicks,
            "@Level" => evt.Level,
            "@Message" => evt.RenderMessage(),
            "@MessageTemplate" => evt.MessageTemplate,
            "@Exception" => evt.Exception is null ? Undefined.Value : evt.Exception,
            "@EventType" => evt.EventType,
            "@Id" => evt.Id,
            _ => evt.HasProperty(root) ? FromJson(evt.GetProperty(root)) : Undefined.Value,
        };
        foreach (var member in path.Skip(1))
        {
            value = value is JsonObject obj && obj.TryGetPropertyValue(member, out var child) ? FromJson(child) : Undefined.Value;
        }
        return value;
    }

    // Arms are typed object: JsonNode's implicit conversions would otherwise turn the scalars back into nodes.
    internal static object? FromJson(JsonNode? node) => node switch
    {
        null => (object?)null,
        JsonValue v when v.GetValueKind() == JsonValueKind.String => (object)v.GetValue<string>(),
        JsonValue v when v.GetValueKind() == JsonValueKind.Number => decimal.TryParse(v.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (decimal)v.GetValue<double>(),
        JsonValue v when v.GetValueKind() == JsonValueKind.True => true,
        JsonValue v when v.GetValueKind() == JsonValueKind.False => false,
        _ => node,
    };
}

internal sealed class NotExpression(FilterExpression operand) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt) => operand.Evaluate(evt) is not true;
}

internal sealed class LogicalExpression(bool isAnd, FilterExpression left, FilterExpression right) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt) => isAnd
        ? left.Evaluate(evt) is true && right.Evaluate(evt) is true
        : left.Evaluate(evt) is true || right.Evaluate(evt) is true;
}

internal sealed class ComparisonExpression(string op, FilterExpression left, FilterExpression right) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt)
    {
        var l = left.Evaluate(evt);
        var r = right.Evaluate(evt);
        if (l is Undefined || r is Undefined)
        {
            return false;
        }
        return op switch
        {
            "=" => AreEqual(l, r),
            "<>" => !AreEqual(l, r),
            _ => l is decimal a && r is decimal b && op switch
            {
                "<" => a < b,
                "<=" => a <= b,
                ">" => a > b,
                ">=" => a >= b,
                _ => false,
            },
        };
    }

    private static bool AreEqual(object? l, object? r) => (l, r) switch
    {
        (null, null) => true,
        (decimal a, decimal b) => a == b,
        (string a, string b) => string.Equals(a, b, StringComparison.Ordinal),
        (bool a, bool b) => a == b,
        (JsonNode a, JsonNode b) => JsonNode.DeepEquals(a, b),
        _ => false,
    };
}

internal sealed class CallExpression(string name, List<FilterExpression> args) : FilterExpression
{
    public override object? Evaluate(StoredEvent evt)
    {
        var values = args.Select(a => a.Evaluate(evt)).ToList();
        switch (name.ToLowerInvariant())
        {
            case "datetime":
                if (values.Count == 1 && values[0] is string s &&
                    DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dto))
                {
                    return (decimal)dto.UtcTicks;
                }
                return Undefined.Value;
            case "has":
            case "isdefined":
                return values.Count == 1 && values[0] is not Undefined;
            case "contains":
                return values is [string t1, string p1] && t1.Contains(p1, StringComparison.Ordinal);
            case "startswith":
                return values is [string t2, string p2] && t2.StartsWith(p2, StringComparison.Ordinal);
            case "endswith":
                return values is [string t3, string p3] && t3.EndsWith(p3, StringComparison.Ordinal);
            default:
                throw new InvalidOperationException("Unknown function " + name);
        }
    }
}

public static class FilterParser
{
    private enum Kind { Identifier, String, Number, Symbol, End }

    private readonly record struct Token(Kind Kind, string Text);

    /// <summary>
    /// Only these six functions are known to this stub; Seq's query language has more, such as
    /// Now(), and any other name followed by an opening parenthesis is rejected here with a
    /// FormatException.
    /// </summary>
    private static readonly string[] Functions = ["datetime", "has", "isdefined", "contains", "startswith", "endswith"];

    public static FilterExpression Parse(string filter)
    {
        var tokens = Tokenize(filter);
        var pos = 0;
        var expr = ParseOr(tokens, ref pos);
        if (tokens[pos].Kind != Kind.End)
        {
            throw new FormatException($"Unexpected '{tokens[pos].Text}'.");
        }
        return expr;
    }

    private static bool IsWord(Token t, string word) =>
        t.Kind == Kind.Identifier && string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase);

    private static FilterExpression ParseOr(List<Token> tokens, ref int pos)
    {
        var left = ParseAnd(tokens, ref pos);
        while (IsWord(tokens[pos], "or"))
        {
            pos++;
            left = new LogicalExpression(false, left, ParseAnd(tokens, ref pos));
        }
        return left;
    }

    private static FilterExpression ParseAnd(List<Token> tokens, ref int pos)
    {
        var left = ParseNot(tokens, ref pos);
        while (IsWord(tokens[pos], "and"))
        {
            pos++;
            left = new LogicalExpression(true, left, ParseNot(tokens, ref pos));
        }
        return left;
    }

    private static FilterExpression ParseNot(List<Token> tokens, ref int pos)
    {
        if (IsWord(tokens[pos], "not"))
        {
            pos++;
            return new NotExpression(ParseNot(tokens, ref pos));
        }
        return ParseComparison(tokens, ref pos);
    }

    private static FilterExpression ParseComparison(List<Token> tokens, ref int pos)
    {
        var left = ParsePrimary(tokens, ref pos);
        var t = tokens[pos];
        // Seq's filter language also has arithmetic and the like operator; this stub's tokenizer
        // and parser reject both with a FormatException, and a comparison takes a single primary
        // on each side, so comparisons cannot be chained.
        if (t.Kind == Kind.Symbol && t.Text is "=" or "==" or "<>" or "!=" or "<" or "<=" or ">" or ">=")
        {
            pos++;
            var op = t.Text switch { "==" => "=", "!=" => "<>", _ => t.Text };
            return new ComparisonExpression(op, left, ParsePrimary(tokens, ref pos));
        }
        return left;
    }

    private static FilterExpression ParsePrimary(List<Token> tokens, ref int pos)
    {
        var t = tokens[pos++];
        switch (t.Kind)
        {
            case Kind.String:
                return new ConstantExpression(t.Text);
            case Kind.Number:
                return new ConstantExpression(decimal.Parse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture));
            case Kind.Symbol when t.Text == "(":
                var inner = ParseOr(tokens, ref pos);
                Expect(tokens, ref pos, ")");
                return inner;
            case Kind.Symbol when t.Text == "-" && tokens[pos].Kind == Kind.Number:
                return new ConstantExpression(-decimal.Parse(tokens[pos++].Text, NumberStyles.Float, CultureInfo.InvariantCulture));
            case Kind.Identifier:
                if (IsWord(t, "true")) return new ConstantExpression(true);
                if (IsWord(t, "false")) return new ConstantExpression(false);
                if (IsWord(t, "null")) return new ConstantExpression(null);
                if (tokens[pos].Kind == Kind.Symbol && tokens[pos].Text == "(")
                {
                    if (!Functions.Contains(t.Text.ToLowerInvariant()))
                    {
                        throw new FormatException($"Unknown function '{t.Text}'.");
                    }
                    pos++;
                    var args = new List<FilterExpression>();
                    if (!(tokens[pos].Kind == Kind.Symbol && tokens[pos].Text == ")"))
                    {
                        args.Add(ParseOr(tokens, ref pos));
                        while (tokens[pos].Kind == Kind.Symbol && tokens[pos].Text == ",")
                        {
                            pos++;
                            args.Add(ParseOr(tokens, ref pos));
                        }
                    }
                    Expect(tokens, ref pos, ")");
                    return new CallExpression(t.Text, args);
                }
                return new PropertyExpression(t.Text.Split('.'));
            default:
                throw new FormatException($"Unexpected '{t.Text}'.");
        }
    }

    private static void Expect(List<Token> tokens, ref int pos, string symbol)
    {
        if (tokens[pos].Kind != Kind.Symbol || tokens[pos].Text != symbol)
        {
            throw new FormatException($"Expected '{symbol}'.");
        }
        pos++;
    }

    private static List<Token> Tokenize(string s)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (c == '\'')
            {
                var sb = new System.Text.StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw new FormatException("Unterminated string.");
                    if (s[i] == '\'')
                    {
                        if (i + 1 < s.Length && s[i + 1] == '\'')
                        {
                            sb.Append('\'');
                            i += 2;
                            continue;
                        }
                        i++;
                        break;
                    }
                    sb.Append(s[i++]);
                }
                tokens.Add(new Token(Kind.String, sb.ToString()));
            }
            else if (char.IsDigit(c))
            {
                var start = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                tokens.Add(new Token(Kind.Number, s[start..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '@')
            {
                var start = i;
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.')) i++;
                tokens.Add(new Token(Kind.Identifier, s[start..i]));
            }
            else
            {
                var two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                if (two is "==" or "<>" or "!=" or "<=" or ">=")
                {
                    tokens.Add(new Token(Kind.Symbol, two));
                    i += 2;
                }
                else if ("=<>(),-".Contains(c))
                {
                    tokens.Add(new Token(Kind.Symbol, c.ToString()));
                    i++;
                }
                else
                {
                    throw new FormatException($"Unexpected character '{c}'.");
                }
            }
        }
        tokens.Add(new Token(Kind.End, ""));
        return tokens;
    }
}
