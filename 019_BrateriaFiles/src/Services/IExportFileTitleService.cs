/*
 * Makes a file at the given path carry the desired title.
 */
namespace Brateria.Files.Services;

public interface IExportFileTitleService
{
    void SyncTitle(string filePath, string desiredTitle);
}
