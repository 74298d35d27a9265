/*
 * Maps raw system notes to friendlier messages using key;message pairs read at construction from a
 * text file under the application base directory. TranslateErrorMessage returns the message of the
 * first key found as a whole word, ignoring case. When no key matches, it returns the note
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Brateria.Dossiers.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
public class TranslateErrorService : ITranslateErrorService
{
    private readonly string _filePath;

    public TranslateErrorService():this("Resources/ErrorTranslation.txt")
    {
    }

    private List<(string key, string message)> _errorTranslations = [];

    internal TranslateErrorService(string filePath)
    {
        _filePath = filePath;
        SetList();
    }

    public string TranslateErrorMessage(string systemNote)
    {
        (string key, string message)? Translation = null;

        foreach (var map in _errorTranslations)
        {
            var pattern = @"\b" + Regex.Escape(map.key) + @"\b";
            // Keys are sorted longest first, so a note matching both "timeout" and "connection
            // timeout" gets the longer key's message.
            if (Regex.IsMatch(systemNote, pattern, RegexOptions.IgnoreCase))
            {
                Translation = map;
                break;
            }
        }

        if (Translation != null)
        {
            return Translation.Value.message;
        }
        else
        {
            return systemNote;
        }
    }

    private void SetList()
    {
        var path = Path.Combine(AppContext.BaseDirectory, _filePath);
        // The line is split at the first semicolon, lines without one are dropped, and both sides
        // are trimmed. For example, "  Timeout ; Try again " becomes key "Timeout" and message
        // "Try again".
        _errorTranslations = [.. System.IO.File.ReadLines(path)
            .Select(line => Regex.Match(line, @"^\s*(?<key>[^;]+?)\s*;\s*(?<msg>.*)\s*$"))
            .Where(m => m.Success)
            .Select(m => (key: m.Groups["key"].Value.Trim(), msg: m.Groups["msg"].Value.Trim()))
            // match long keys first in case multiple keys match
            .OrderByDescending(x => x.key.Length)];
    }
}
