// Stand-in for the Foxit PDF SDK: replacement of the members this project calls; not the vendor's code.
// The licence call (foxit.common.Library.Initialize) always refuses.
using PdfSharp.Fonts;

namespace foxit.common
{
    /// <summary>
    /// Finds a TrueType file for a family name in the system font folders, for PDFsharp, which embeds the fonts it
    /// draws with. A family without its own file (e.g. Helvetica) takes a metric-compatible sans serif, then any sans.
    /// </summary>
    internal sealed class FontFiles : IFontResolver
    {
        private static readonly object _sync = new();
        private static readonly string[] _substitutes = { "LiberationSans", "Arimo", "Arial", "DejaVuSans", "FreeSans" };

        internal static void Register()
        {
            lock (_sync)
            {
                // Only as the fallback, so a resolver the host set up keeps precedence.
                GlobalFontSettings.FallbackFontResolver ??= new FontFiles();
            }
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var files = FontFolders()
                .Where(Directory.Exists)
                .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories))
                .ToList();

            foreach (var family in new[] { familyName.Replace(" ", "") }.Concat(_substitutes))
            {
                var style = bold ? (italic ? "BoldItalic" : "Bold") : (italic ? "Italic" : "");
                var wanted = style.Length == 0 ? new[] { family, family + "-Regular" } : new[] { family + "-" + style, family + style };
                var file = files.FirstOrDefault(f => wanted.Contains(Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase));
                if (file != null)
                    return new FontResolverInfo(file);
            }

            return null;
        }

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);

        private static IEnumerable<string> FontFolders()
        {
            yield return "/usr/share/fonts";
            yield return "/usr/local/share/fonts";
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts");
            yield return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        }
    }
}
