// Stand-in for an Elasticsearch server: evaluates the query DSL parts this project sends (bool, term, terms,
// match, match_phrase, multi_match, query_string, simple_query_string, more_like_this, ids, exists, range,
// match_all) over the kept documents; not the vendor's code.
// Text is analysed by lower-casing and splitting on anything that is not a letter or digit. Scores are a
// plain tf-idf sum; more_like_this scores by overlap with the terms picked from the "like" texts.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElasticServer;

/// <summary>
/// Decides whether one document matches a query and scores it. Evaluate dispatches on the query
/// object's single key and returns a score, or null for no match; bool calls Evaluate again for
/// each clause. Document frequencies for idf are counted per field over the whole document list on
/// first use and then cached, so later changes to that list are not reflected for fields already
/// counted.
/// </summary>
public sealed class QueryEngine
{
    private readonly List<StoredDocument> _documents;
    private readonly Dictionary<string, Dictionary<string, int>> _docFreqByField = [];

    public QueryEngine(List<StoredDocument> documents)
    {
        _documents = documents;
    }

    /// <summary>Returns the score of a matching document, or null when it does not match.</summary>
    public double? Evaluate(JsonNode? query, StoredDocument doc)
    {
        if (query == null)
        {
            return 1.0;
        }
        if (query is not JsonObject obj || obj.Count != 1)
        {
            throw Parsing("query must be an object with a single query type");
        }
        var (type, body) = obj.First();
        // Boost is ignored throughout, so constant_score always scores 1.0, where Elasticsearch
        // gives it the boost's value.
        return type switch
        {
            "match_all" => 1.0,
            "match_none" => null,
            "bool" => Bool(AsObject(body, type), doc),
            "term" => Term(AsObject(body, type), doc),
            "terms" => Terms(AsObject(body, type), doc),
            "ids" => Ids(AsObject(body, type), doc),
            "exists" => FieldValues(doc.Source, Str(AsObject(body, type)["field"])).Count > 0 ? 1.0 : null,
            "range" => Range(AsObject(body, type), doc),
            "match" => Match(AsObject(body, type), doc, phrase: false),
            "match_phrase" => Match(AsObject(body, type), doc, phrase: true),
            "multi_match" => MultiMatch(AsObject(body, type), doc),
            "query_string" or "simple_query_string" => QueryString(AsObject(body, type), doc),
            "more_like_this" => MoreLikeThis(AsObject(body, type), doc),
            "constant_score" => Evaluate(AsObject(body, type)["filter"], doc) is null ? null : 1.0,
            _ => throw Parsing($"unknown query [{type}]"),
        };
    }

    private static ElasticException Parsing(string reason) => new(400, "parsing_exception", reason);

    private static JsonObject AsObject(JsonNode? node, string type) =>
        node as JsonObject ?? throw Parsing($"[{type}] query malformed, no start_object after query name");

    private static string? Str(JsonNode? node) => node switch
    {
        null => null,
        JsonValue v when v.GetValueKind() == JsonValueKind.String => v.GetValue<string>(),
        _ => node.ToJsonString(),
    };

    // Arrays are spelled out: a collection expression here would build a JsonArray and re-parent the node.
    private static IEnumerable<JsonNode?> Clauses(JsonNode? node) => node switch
    {
        null => Array.Empty<JsonNode?>(),
        JsonArray array => array,
        _ => new[] { node },
    };

    private double? Bool(JsonObject body, StoredDocument doc)
    {
        double score = 0;
        var must = Clauses(body["must"]).ToList();
        var filter = Clauses(body["filter"]).ToList();
        var should = Clauses(body["should"]).ToList();
        foreach (var clause in must)
        {
            var s = Evaluate(clause, doc);
            if (s == null) return null;
            score += s.Value;
        }
        foreach (var clause in filter)
        {
            if (Evaluate(clause, doc) == null) return null;
        }
        foreach (var clause in Clauses(body["must_not"]))
        {
            if (Evaluate(clause, doc) != null) return null;
        }
        var shouldMatched = 0;
        foreach (var clause in should)
        {
            var s = Evaluate(clause, doc);
            if (s != null)
            {
                shouldMatched++;
                score += s.Value;
            }
        }
        var minimumShould = body["minimum_should_match"] is { } msm
            ? MinimumShouldMatch(Str(msm)!, should.Count)
            : (must.Count == 0 && filter.Count == 0 && should.Count > 0 ? 1 : 0);
        if (shouldMatched < minimumShould) return null;
        // A bool of filters alone scores 0, as in filter context.
        return must.Count == 0 && shouldMatched == 0 ? 0.0 : score;
    }

    /// <summary>"3", "-1", "50%" or "-25%" of the optional clause count.</summary>
    private static int MinimumShouldMatch(string spec, int count)
    {
        spec = spec.Trim();
        int value;
        if (spec.EndsWith('%'))
        {
            var percent = int.Parse(spec[..^1], CultureInfo.InvariantCulture);
            value = percent >= 0 ? (int)Math.Floor(count * percent / 100.0) : count - (int)Math.Floor(count * -percent / 100.0);
        }
        else
        {
            var n = int.Parse(spec, CultureInfo.InvariantCulture);
            value = n >= 0 ? n : count + n;
        }
        return Math.Clamp(value, 0, count);
    }

    private static (string Field, JsonNode? Value) SingleField(JsonObject body, string valueMember)
    {
        var pair = body.FirstOrDefault(kv => kv.Key is not "boost" and not "_name");
        if (pair.Key == null) throw Parsing("query does not name a field");
        return pair.Value is JsonObject inner && inner.ContainsKey(valueMember)
            ? (pair.Key, inner[valueMember])
            : (pair.Key, pair.Value);
    }

    /// <summary>
    /// Values at a dotted path ("a.b"), arrays flattened. A ".keyword" suffix names the exact value of a text field.
    /// </summary>
    public static List<JsonNode> FieldValues(JsonObject source, string? field)
    {
        var result = new List<JsonNode>();
        if (field == null) return result;
        if (field.EndsWith(".keyword", StringComparison.Ordinal))
        {
            field = field[..^".keyword".Length];
        }
        IEnumerable<JsonNode?> current = [source];
        foreach (var part in field.Split('.'))
        {
            current = current.SelectMany(n => n switch
            {
                JsonObject o when o.TryGetPropertyValue(part, out var child) => Flatten(child),
                _ => [],
            });
        }
        result.AddRange(current.Where(n => n != null)!);
        return result;
    }

    private static IEnumerable<JsonNode?> Flatten(JsonNode? node) => node is JsonArray a ? a.SelectMany(Flatten) : new[] { node };

    private static bool TermEquals(JsonNode stored, JsonNode? term, bool exact)
    {
        if (term == null) return false;
        var storedKind = stored.GetValueKind();
        var termText = Str(term)!;
        if (storedKind == JsonValueKind.Number)
        {
            return decimal.TryParse(stored.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var a) &&
                   decimal.TryParse(termText, NumberStyles.Float, CultureInfo.InvariantCulture, out var b) && a == b;
        }
        if (storedKind is JsonValueKind.True or JsonValueKind.False)
        {
            return string.Equals(stored.ToJsonString(), termText, StringComparison.OrdinalIgnoreCase);
        }
        if (storedKind == JsonValueKind.String)
        {
            var text = stored.GetValue<string>();
            // The whole value, or (for a text field) one of its analysed tokens.
            return text == termText || (!exact && Analyzer.Tokens(text).Contains(termText));
        }
        return false;
    }

    private static double? Term(JsonObject body, StoredDocument doc)
    {
        var (field, value) = SingleField(body, "value");
        var exact = field.EndsWith(".keyword", StringComparison.Ordinal);
        return FieldValues(doc.Source, field).Any(v => TermEquals(v, value, exact)) ? 1.0 : null;
    }

    private static double? Terms(JsonObject body, StoredDocument doc)
    {
        var (field, values) = SingleField(body, "value");
        var exact = field.EndsWith(".keyword", StringComparison.Ordinal);
        var stored = FieldValues(doc.Source, field);
        return Clauses(values).Any(t => stored.Any(v => TermEquals(v, t, exact))) ? 1.0 : null;
    }

    private static double? Ids(JsonObject body, StoredDocument doc) =>
        Clauses(body["values"]).Any(v => Str(v) == doc.Id) ? 1.0 : null;

    private static double? Range(JsonObject body, StoredDocument doc)
    {
        // Bounds are compared as numbers, or else as ordinal strings. Options such as format and
        // time_zone, and date math like "now-1d", are ignored, whereas Elasticsearch resolves them
        // on date fields.
        var (field, _) = SingleField(body, "__none__");
        if (body[field] is not JsonObject bounds) throw Parsing("[range] query malformed");
        foreach (var value in FieldValues(doc.Source, field))
        {
            var ok = true;
            foreach (var (op, bound) in bounds)
            {
                if (op is not ("gt" or "gte" or "lt" or "lte") || bound == null) continue;
                var cmp = Compare(value, bound);
                ok &= op switch { "gt" => cmp > 0, "gte" => cmp >= 0, "lt" => cmp < 0, _ => cmp <= 0 };
            }
            if (ok) return 1.0;
        }
        return null;
    }

    public static int Compare(JsonNode? a, JsonNode? b)
    {
        if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
        var ta = Str(a)!;
        var tb = Str(b)!;
        if (decimal.TryParse(ta, NumberStyles.Float, CultureInfo.InvariantCulture, out var da) &&
            decimal.TryParse(tb, NumberStyles.Float, CultureInfo.InvariantCulture, out var db))
        {
            return da.CompareTo(db);
        }
        return string.CompareOrdinal(ta, tb);
    }

    // ---- full text ----

    private static List<string> TextFields(JsonObject source, JsonNode? fields)
    {
        // Boosts after ^ are dropped, so "title^3" weighs the same as "title", unlike
        // Elasticsearch.
        var names = Clauses(fields).Select(Str).Where(f => f != null && f != "*").Select(f => f!.Split('^')[0]).ToList();
        // Without named fields, only top-level string values are searched, and nested objects and
        // string arrays are skipped. Elasticsearch's default covers all eligible fields.
        if (names.Count > 0) return names;
        // No fields (or "*"): every string field of the document.
        return source.Where(kv => kv.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String).Select(kv => kv.Key).ToList();
    }

    private List<string> DocTokens(StoredDocument doc, string field) =>
        FieldValues(doc.Source, field).Where(v => v.GetValueKind() == JsonValueKind.String)
            .SelectMany(v => Analyzer.Tokens(v.GetValue<string>())).ToList();

    private Dictionary<string, int> DocFreq(string field)
    {
        if (!_docFreqByField.TryGetValue(field, out var df))
        {
            df = [];
            foreach (var doc in _documents)
            {
                foreach (var token in DocTokens(doc, field).Distinct())
                {
                    df[token] = df.GetValueOrDefault(token) + 1;
                }
            }
            _docFreqByField[field] = df;
        }
        return df;
    }

    private double Idf(string field, string term) =>
        1.0 + Math.Log((_documents.Count + 1.0) / (DocFreq(field).GetValueOrDefault(term) + 1.0));

    /// <summary>Scores the terms (OR, or all of them with and=true) and phrases against the fields.</summary>
    private double? ScoreText(StoredDocument doc, List<string> fields, List<string> terms, List<List<string>> phrases,
        bool and, int minimumShouldMatch = 1)
    {
        double score = 0;
        var matched = 0;
        var docTokens = fields.ToDictionary(f => f, f => DocTokens(doc, f));

        foreach (var term in terms)
        {
            var best = 0.0;
            foreach (var field in fields)
            {
                var tf = docTokens[field].Count(t => t == term);
                if (tf > 0) best = Math.Max(best, Math.Sqrt(tf) * Idf(field, term));
            }
            if (best > 0)
            {
                matched++;
                score += best;
            }
            else if (and)
            {
                return null;
            }
        }
        foreach (var phrase in phrases)
        {
            var found = fields.Any(f => ContainsRun(docTokens[f], phrase));
            if (found)
            {
                matched++;
                score += phrase.Sum(t => fields.Max(f => Idf(f, t)));
            }
            else if (and)
            {
                return null;
            }
        }
        var clauses = terms.Count + phrases.Count;
        if (clauses == 0) return null;
        return matched >= Math.Max(minimumShouldMatch, and ? clauses : 1) ? score : null;
    }

    private static bool ContainsRun(List<string> tokens, List<string> run)
    {
        if (run.Count == 0) return true;
        for (var i = 0; i + run.Count <= tokens.Count; i++)
        {
            var ok = true;
            for (var j = 0; j < run.Count && ok; j++) ok = tokens[i + j] == run[j];
            if (ok) return true;
        }
        return false;
    }

    private double? Match(JsonObject body, StoredDocument doc, bool phrase)
    {
        var pair = body.First();
        string? text;
        var and = false;
        var minimum = 1;
        if (pair.Value is JsonObject options)
        {
            text = Str(options["query"]);
            and = string.Equals(Str(options["operator"]), "and", StringComparison.OrdinalIgnoreCase);
            if (options["minimum_should_match"] is { } msm)
            {
                minimum = Math.Max(1, MinimumShouldMatch(Str(msm)!, Analyzer.Tokens(text ?? "").Distinct().Count()));
            }
        }
        else
        {
            text = Str(pair.Value);
        }
        var tokens = Analyzer.Tokens(text ?? "");
        return phrase
            ? ScoreText(doc, [pair.Key], [], [tokens], and: true)
            : ScoreText(doc, [pair.Key], tokens.Distinct().ToList(), [], and, minimum);
    }

    private double? MultiMatch(JsonObject body, StoredDocument doc)
    {
        var tokens = Analyzer.Tokens(Str(body["query"]) ?? "");
        var and = string.Equals(Str(body["operator"]), "and", StringComparison.OrdinalIgnoreCase);
        return ScoreText(doc, TextFields(doc.Source, body["fields"]), tokens.Distinct().ToList(), [], and);
    }

    /// <summary>
    /// Terms, "quoted phrases", +required and -excluded terms; AND/OR/NOT words and default_operator.
    /// </summary>
    private double? QueryString(JsonObject body, StoredDocument doc)
    {
        // Field prefixes, wildcards, fuzzy markers and parentheses have no meaning here: the
        // analyzer splits them into plain terms. For example, "title:foo" becomes the optional
        // terms title and foo, unlike Elasticsearch's query syntax.
        var query = Str(body["query"]) ?? "";
        var and = string.Equals(Str(body["default_operator"]), "and", StringComparison.OrdinalIgnoreCase);
        var optional = new List<string>();
        var required = new List<string>();
        var excluded = new List<string>();
        var phrases = new List<List<string>>();
        var pos = 0;
        var negateNext = false;
        while (pos < query.Length)
        {
            if (char.IsWhiteSpace(query[pos])) { pos++; continue; }
            var sign = query[pos] is '+' or '-' ? query[pos++] : ' ';
            if (pos < query.Length && query[pos] == '"')
            {
                var end = query.IndexOf('"', pos + 1);
                if (end < 0) end = query.Length;
                var run = Analyzer.Tokens(query[(pos + 1)..end]);
                pos = end + 1;
                if (sign == '-' || negateNext) excluded.AddRange(run); else phrases.Add(run);
                negateNext = false;
                continue;
            }
            var start = pos;
            while (pos < query.Length && !char.IsWhiteSpace(query[pos])) pos++;
            var word = query[start..pos];
            if (word is "AND") { and = true; continue; }
            if (word is "OR" or "||" or "&&") continue;
            if (word is "NOT" or "!") { negateNext = true; continue; }
            var tokens = Analyzer.Tokens(word);
            if (sign == '-' || negateNext) excluded.AddRange(tokens);
            else if (sign == '+') required.AddRange(tokens);
            else optional.AddRange(tokens);
            negateNext = false;
        }
        var fields = TextFields(doc.Source, body["fields"] ?? body["default_field"]);
        var allTokens = fields.SelectMany(f => DocTokens(doc, f)).ToHashSet();
        if (excluded.Any(allTokens.Contains)) return null;
        if (required.Count + optional.Count + phrases.Count == 0)
        {
            // Only exclusions: every other document matches.
            return excluded.Count > 0 ? 1.0 : null;
        }
        double score = 0;
        if (required.Count > 0)
        {
            var s = ScoreText(doc, fields, required.Distinct().ToList(), [], and: true);
            if (s == null) return null;
            score += s.Value;
        }
        if (optional.Count + phrases.Count > 0)
        {
            // With required terms present, the optional ones only add to the score (unless AND).
            var s = ScoreText(doc, fields, optional.Distinct().ToList(), phrases, and);
            if (s == null && (and || required.Count == 0)) return null;
            score += s ?? 0;
        }
        return score;
    }

    /// <summary>
    /// Picks the like texts' terms (term frequency >= min_term_freq, document frequency >= min_doc_freq,
    /// word length within bounds), keeps the max_query_terms with the highest tf-idf, and matches
    /// documents holding at least minimum_should_match of them. min_doc_freq defaults to 1 here.
    /// </summary>
    private double? MoreLikeThis(JsonObject body, StoredDocument doc)
    {
        var fields = TextFields(doc.Source, body["fields"]);
        var likeTexts = Clauses(body["like"] ?? body["like_text"]).Select(l => l switch
        {
            JsonObject o when o["_id"] != null => LikedDocument(o, fields),
            _ => Str(l) ?? "",
        }).ToList();
        var minTermFreq = (int?)body["min_term_freq"] ?? 2;
        var minDocFreq = (int?)body["min_doc_freq"] ?? 1;
        var maxDocFreq = (int?)body["max_doc_freq"] ?? int.MaxValue;
        var maxQueryTerms = (int?)body["max_query_terms"] ?? 25;
        var minWordLength = (int?)body["min_word_length"] ?? 0;
        var maxWordLength = (int?)body["max_word_length"] ?? 0;
        var stopWords = Clauses(body["stop_words"]).Select(s => Str(s)?.ToLowerInvariant()).ToHashSet();

        var termFreq = likeTexts.SelectMany(Analyzer.Tokens).GroupBy(t => t).ToDictionary(g => g.Key, g => g.Count());
        var picked = termFreq
            .Where(kv => kv.Value >= minTermFreq)
            .Where(kv => kv.Key.Length >= minWordLength && (maxWordLength == 0 || kv.Key.Length <= maxWordLength))
            .Where(kv => !stopWords.Contains(kv.Key))
            .Select(kv => (Term: kv.Key, Tf: kv.Value, Df: fields.Max(f => DocFreq(f).GetValueOrDefault(kv.Key))))
            .Where(t => t.Df >= minDocFreq && t.Df <= maxDocFreq)
            .Select(t => (t.Term, Weight: t.Tf * fields.Max(f => Idf(f, t.Term))))
            .OrderByDescending(t => t.Weight).ThenBy(t => t.Term, StringComparer.Ordinal)
            .Take(maxQueryTerms)
            .Select(t => t.Term)
            .ToList();
        if (picked.Count == 0) return null;

        var minimum = Math.Max(1, MinimumShouldMatch(Str(body["minimum_should_match"]) ?? "30%", picked.Count));
        foreach (var unlike in Clauses(body["unlike"]).Select(u => Str(u) ?? "").SelectMany(Analyzer.Tokens))
        {
            picked.Remove(unlike);
        }
        return ScoreText(doc, fields, picked, [], and: false, minimum);
    }

    private string LikedDocument(JsonObject reference, List<string> fields)
    {
        var id = Str(reference["_id"]);
        var index = Str(reference["_index"]);
        var liked = _documents.FirstOrDefault(d => d.Id == id && (index == null || d.Index == index));
        return liked == null ? "" : string.Join(' ', fields.SelectMany(f => FieldValues(liked.Source, f)).Select(Str));
    }
}

public static class Analyzer
{
    public static List<string> Tokens(string text)
    {
        var tokens = new List<string>();
        var current = new System.Text.StringBuilder();
        foreach (var c in text)
        {
            if (char.IsLetterOrDigit(c))
            {
                current.Append(char.ToLowerInvariant(c));
            }
            else if (current.Length > 0)
            {
                tokens.Add(current.ToString());
                current.Clear();
            }
        }
        if (current.Length > 0) tokens.Add(current.ToString());
        return tokens;
    }
}
