/*
 * Writes a caller-supplied name into a PDF as its title, both in the Info dictionary and as the
 * XMP dc:title. SyncTitle cleans up the name and retries ApplyTitle when an IOException occurs.
 * ApplyTitle saves the change to a temporary file in the same folder and then swaps it in, so the
 * original is replaced only after a complete save.
 */
using System.IO;
using Aspose.Pdf;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Files.Services;

[ScopedLifetime]
public class ExportFileTitleService : IExportFileTitleService
{
    private const int MaxAttempts = 3;
    private const int BaseDelayMs = 100;

    public void SyncTitle(string filePath, string desiredTitle)
    {
        if (string.IsNullOrWhiteSpace(desiredTitle))
            return;

        // Only the last path segment is kept, and a trailing .pdf in any case is dropped, so "
        // reports/Q1.PDF " becomes "Q1". A name that is only ".pdf" ends up empty, and nothing is
        // written.
        var title = Path.GetFileName(desiredTitle.Trim());
        if (Path.GetExtension(title).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            title = Path.GetFileNameWithoutExtension(title);
        if (string.IsNullOrWhiteSpace(title))
            return;

        // The first two IOExceptions wait 100 ms and then 200 ms before the next try. On the third
        // attempt the filter no longer matches, so that exception propagates.
        for (var attempt = 1;; attempt++)
        {
            try
            {
                ApplyTitle(filePath, title);
                return;
            }
            catch (IOException) when (attempt < MaxAttempts)
            {
                Thread.Sleep(BaseDelayMs * attempt);
            }
        }
    }

    private static void ApplyTitle(string filePath, string title)
    {
        var tempPath = Path.Combine(Path.GetDirectoryName(filePath), $"{Guid.NewGuid():N}.pdf");
        try
        {
            using (var document = new Aspose.Pdf.Document(filePath))
            {
                // An unchanged title returns before any save, so no temp file exists and the
                // original file is left untouched.
                if (string.Equals(document.Info.Title, title, StringComparison.Ordinal))
                    return;

                document.Info.Title = title;
                try
                {
                    document.Metadata["dc:title"] = title;
                }
                catch
                {
                    // If setting dc:title throws, the dc prefix is registered and the assignment
                    // is tried once more.
                    document.Metadata.RegisterNamespaceUri("dc", "http://purl.org/dc/elements/1.1/");
                    document.Metadata["dc:title"] = title;
                }

                document.Save(tempPath);
            }

            // Any failure here or earlier falls into the catch, which deletes the temp file and
            // rethrows.
            File.Replace(tempPath, filePath, null);
        }
        catch
        {
            if (File.Exists(tempPath))
                File.Delete(tempPath);
            throw;
        }
    }
}
