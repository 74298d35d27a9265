/*
 * Deletes one named export from a dossier's Exports folder: the export folder, its zip file and
 * any split parts such as name.zip.001. The tenant comes from VirtualTenantId or from the
 * signed-in user. If the Exports folder does not exist, nothing is done. Files are deleted first,
 * then matching directories.
 */
using System.Globalization;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.File.CommandHandlers;

public class CleanupExportCommandHandler : IRequestHandler<CleanupExportCommand>
{
    private readonly FileSettings _fileSettings;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public CleanupExportCommandHandler(FileSettings fileSettings, ISignedInUserProvider signedInUserProvider)
    {
        _fileSettings = fileSettings;
        _signedInUserProvider = signedInUserProvider;
    }

    public async Task Handle(CleanupExportCommand request, CancellationToken cancellationToken)
    {
        if (request.CleanupCommand == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.CleanupCommand));
        }

        if (request.CleanupCommand.FileName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.CleanupCommand.FileName));
        }

        if (!request.CleanupCommand.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.CleanupCommand.DossierId));
        }

        string destinationFolder;

        // A VirtualTenantId takes priority, so no signed-in user is needed in that case.
        if (request.CleanupCommand.VirtualTenantId != null)
        {
            destinationFolder = Path.Combine(_fileSettings.FilesRoot, request.CleanupCommand.VirtualTenantId.Value.ToString(), request.CleanupCommand.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        }
        else
        {
            var signedInUser = await _signedInUserProvider.GetAsync();

            if (signedInUser == null)
            {
                throw new RequiredPropertyIsNullException(nameof(signedInUser));
            }

            destinationFolder = Path.Combine(_fileSettings.FilesRoot, signedInUser.Tenant.ExternalId.ToString(), request.CleanupCommand.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        }

        // A missing Exports folder means there is nothing to clean up, so this is not treated as
        // an error.
        if (!Directory.Exists(destinationFolder))
        {
            return;
        }

        // The search is recursive, so files inside the export's folder match through their
        // top-level segment.
        var filesInDirectory = Directory.GetFiles(destinationFolder, "*", SearchOption.AllDirectories);

        foreach (var file in filesInDirectory.Where(file => BelongsToExport(file, destinationFolder, request.CleanupCommand.FileName)))
        {
            System.IO.File.Delete(file);
        }

        // Directories are listed after the file pass, so only the now-empty folder trees of the
        // export are left to remove.
        var directoriesInDirectory = Directory.GetDirectories(destinationFolder, "*", SearchOption.AllDirectories);

        foreach (var dir in directoriesInDirectory.Where(dir => BelongsToExport(dir, destinationFolder, request.CleanupCommand.FileName)))
        {
            // A listed subdirectory may already be gone if its matching parent was deleted
            // recursively earlier in this loop.
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// Matches on the first path segment below the root only. For name "Export1", the paths
    /// "Export1/a.pdf", "Export1.zip" and "Export1.zip.002" match, but "Export10" and
    /// "Other/Export1" do not.
    /// </summary>
    private static bool BelongsToExport(string path, string root, string name)
    {
        var top = Path.GetRelativePath(root, path).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })[0];
        return top == name || top == name + ".zip" || top.StartsWith(name + ".zip.", StringComparison.Ordinal);
    }
}
