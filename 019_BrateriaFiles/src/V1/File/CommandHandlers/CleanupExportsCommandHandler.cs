/*
 * Deletes old export output for every tenant and dossier under FilesRoot. In each dossier's
 * Exports folder, it deletes top-level files and subfolders whose creation time is more than 48
 * hours before the current local time. Deleting a subfolder also deletes everything inside it,
 * whatever the age of its contents.
 */
using MediatR;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Command;

namespace Brateria.Files.V1.File.CommandHandlers;

public class CleanupExportsCommandHandler : IRequestHandler<CleanupExportsCommand>
{
    private readonly FileSettings _fileSettings;

    public CleanupExportsCommandHandler(FileSettings fileSettings)
    {
        _fileSettings = fileSettings;
    }

    public Task Handle(CleanupExportsCommand request, CancellationToken cancellationToken)
    {
        var fileRootFolder = _fileSettings.FilesRoot;

        foreach (var tenant in Directory.GetDirectories(fileRootFolder))
        {
            // Each tenant folder's subfolders are treated as dossier folders; those without an
            // Exports folder are skipped.
            foreach (var dossier in Directory.GetDirectories(Path.Combine(fileRootFolder, tenant)))
            {
                var directory = Path.Combine(dossier, "Exports");

                if (Directory.Exists(directory))
                {
                    foreach (var file in Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly))
                    {
                        // Local creation time is compared with a cutoff 48 hours back: a file
                        // created 49 hours ago is deleted, one created 47 hours ago is kept.
                        if (System.IO.File.GetCreationTime(file) < DateTime.Now.AddHours(-48))
                        {
                            System.IO.File.Delete(file);
                        }
                    }

                    foreach (var subDirectory in Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly))
                    {
                        // Only the age of the subfolder itself is checked before the recursive
                        // delete.
                        if (Directory.GetCreationTime(subDirectory) < DateTime.Now.AddHours(-48))
                        {
                            Directory.Delete(subDirectory, true);
                        }
                    }
                }
            }
        }

        return Task.CompletedTask;
    }
}
