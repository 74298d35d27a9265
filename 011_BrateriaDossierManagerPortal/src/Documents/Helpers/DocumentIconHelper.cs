/*
 * Turns a file name into a Bootstrap icon class name. It takes the lowercased text after the last
 * dot and folds two aliases. Three extensions get fixed icons, and listed extensions get a
 * filetype icon. Anything else falls back to a generic file icon.
 */
using System.Globalization;

namespace Brateria.DossierManager.Portal.Documents.Helpers;

public static class DocumentIconHelper
{
    private static readonly string[] _knownIcons =
    [
        "jpg", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx",
        "txt", "csv", "png", "mp3", "mp4", "html", "js", "css", "json"
    ];

    private static readonly Dictionary<string, string> _specialIcons = new()
    {
        { "zip", "bi-file-zip" },
        { "msg", "bi-envelope-at" },
        { "eml", "bi-envelope-at" }
    };

    public static string GetIcon(string fileName)
    {
        // A name with no dot yields the whole name, so "README" becomes "readme" and gets the
        // fallback icon. A null name yields an empty extension.
        var extension = fileName
            ?.Split('.')
            ?.Last()
            ?.ToLower(CultureInfo.InvariantCulture)
            ?? string.Empty;

        // Normalize known aliases
        if (extension == "jpeg") extension = "jpg";
        if (extension == "htm") extension = "html";

        // 🔹 Special cases first
        if (_specialIcons.TryGetValue(extension, out var specialIcon))
            return specialIcon;

        // 🔹 Check if we have an actual Bootstrap icon
        return _knownIcons.Contains(extension)
            ? $"bi-filetype-{extension}"
            : "bi-file-earmark"; // fallback
    }
}
