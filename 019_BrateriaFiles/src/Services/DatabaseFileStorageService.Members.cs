/*
 * Implements the database-backed file storage members: a row's bytes are written to a temp file
 * and optionally unzipped, export and JSON batches are written into the tenant's and dossier's
 * Exports folder under FilesRoot, rows are deleted, and an extracted disk file is zipped back.
 * These members share the class's repository, file settings, signed-in user provider and logger.
 * During an export, problems with a single item are added to a list and that item is skipped, so
 * the remaining items are still written. All collected messages are then thrown together as one
 * ValidationException. Each path built from request values is checked with
 * DiskFileStorageService.IsWithinFolder before any file is written to it.
 */
using System.Globalization;
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Constants;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Helpers;

namespace Brateria.Files.Services;

/// <summary>
/// The members DiskFileStorageService has, over the database rows: the content comes from
/// DatabaseFile.FileContent instead of a file on disk, and deleting a file deletes its row.
/// Exports are written to the same folders under FilesRoot as the disk storage writes them.
/// </summary>
public partial class DatabaseFileStorageService
{
    /// <summary>
    /// A database file has no path of its own: its content is written to a file in the temp
    /// folder, and with shouldExtract that zip is extracted next to it, as the disk storage does.
    /// </summary>
    public async Task<string> GetFilePathAsync(Guid fileId, bool shouldExtract = false)
    {
        // The row is looked up by fileId. A missing row throws RequiredPropertyIsNullException, so
        // this method never returns a path for an unknown id.
        var databaseFile = await _repository.GetDatabaseFileAsync(fileId);

        if (databaseFile == null)
        {
            throw new RequiredPropertyIsNullException(nameof(DatabaseFile));
        }

        // Every call uses the same temp subfolder, and the file is named by FileExternalId
        // followed directly by Extension. Calls for the same row therefore overwrite one file
        // rather than creating copies.
        var folder = Path.Combine(Path.GetTempPath(), "Brateria.Files");
        Directory.CreateDirectory(folder);
        var filePath = Path.Combine(folder, $"{databaseFile.FileExternalId}{databaseFile.Extension}");
        await System.IO.File.WriteAllBytesAsync(filePath, databaseFile.FileContent);

        if (!shouldExtract)
        {
            return filePath;
        }

        // The extraction folder sits next to the file and has the file's name without its
        // extension. For "abc.zip" the folder is "abc".
        var extractPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(filePath));

        // ExtractToDirectory throws an IOException when a file it would create already exists. A
        // folder left by an earlier call is therefore removed before extracting again.
        if (Directory.Exists(extractPath))
        {
            Directory.Delete(extractPath, true);
        }

        ZipFile.ExtractToDirectory(filePath, extractPath);
        // After extraction the temp zip is deleted, so only the folder remains and the caller
        // receives the folder path.
        System.IO.File.Delete(filePath);

        // The whole extracted tree is searched, but only the first file named "Z.zip" is handled.
        // It is unpacked into a sibling folder "Z" and then deleted, and any further Z.zip files
        // stay zipped.
        var nestedZip = Directory.EnumerateFiles(extractPath, "Z.zip", SearchOption.AllDirectories).FirstOrDefault();

        if (nestedZip != null)
        {
            var zipDir = Path.GetDirectoryName(nestedZip)!;
            ZipFile.ExtractToDirectory(nestedZip, Path.Combine(zipDir, Path.GetFileNameWithoutExtension(nestedZip)));
            System.IO.File.Delete(nestedZip);
        }

        return extractPath;
    }

    public async Task<CreateExportBatchResponseDto> CreateExportBatchAsync(CreateExportBatchCommand command)
    {
        // Each of these required members throws RequiredPropertyIsNullException named after the
        // member, before anything is read or written.
        if (command.Batch == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch));
        }

        if (command.Batch.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.DossierId));
        }

        if (command.Batch.FolderRoot == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.FolderRoot));
        }

        if (command.Batch.FileFolderName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.FileFolderName));
        }

        if (command.Batch.BatchItems == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.BatchItems));
        }

        var fileSettings = _fileSettings ?? throw new RequiredPropertyIsNullException(nameof(FileSettings));
        // The keys of BatchItems are file external ids. The rows for all of them are fetched in
        // one call.
        var databaseFiles = await _repository.GetDatabaseFilesAsync(command.Batch.BatchItems.Keys.ToList());
        // Without a VirtualTenantId on the batch, the signed-in user's tenant external id is used.
        var virtualTenantId = command.Batch.VirtualTenantId ?? (await _signedInUserProvider.GetAsync()).Tenant.ExternalId;
        var errors = new List<string>();

        // The resulting layout is FilesRoot/tenant/dossier/Exports/FolderRoot/FileFolderName. An
        // int formatted without a format string gets no group separators, so dossier 1234 gives
        // "1234".
        var exportsFolder = Path.Combine(fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        var batchFolder = Path.Combine(exportsFolder, command.Batch.FolderRoot);
        var folderRoot = Path.Combine(batchFolder, command.Batch.FileFolderName);
        // If IsWithinFolder does not accept the batch folder under Exports, or the file folder
        // under the batch folder, the whole batch is refused before any directory is created.
        if (!DiskFileStorageService.IsWithinFolder(exportsFolder, batchFolder) || !DiskFileStorageService.IsWithinFolder(batchFolder, folderRoot))
        {
            throw new ValidationException(new List<string> { "Er is een fout opgetreden tijdens het exporteren. De exportmap is ongeldig." });
        }

        // ToDictionary throws ArgumentException when two rows share a FileExternalId.
        var filesByExternalId = databaseFiles.ToDictionary(file => file.FileExternalId);
        // The order of the checks below matters: missing name, then missing source, then removed.
        // Because of this, a removed item whose source row is missing is still reported as an
        // error.
        foreach (var (fileExternalId, batchItem) in command.Batch.BatchItems)
        {
            if (batchItem.FileName == null)
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Een bestandsnaam ontbreekt.");
                continue;
            }

            if (!filesByExternalId.TryGetValue(fileExternalId, out var sourceFile))
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Het bronbestand kon niet worden gevonden, bestandsnaam: " + batchItem.FileName);
                _logger.LogError("Missing source file while exporting dossier {DossierId}, documentId: {DocumentId}, fileExternalId: {FileExternalId}, filename: {FileName}", command.Batch.DossierId, batchItem.DossierDocumentId, fileExternalId, batchItem.FileName);
                continue;
            }

            if (batchItem.IsRemoved == true)
            {
                continue;
            }

            // A rejected or returned document is skipped in every folder except "Origineel". In
            // "Origineel" it is also copied into "Uitval", and then falls through to the normal
            // export below, even when the copy failed.
            if (batchItem.DocumentState is DocumentState.Rejected or DocumentState.Returned)
            {
                if (command.Batch.FileFolderName != "Origineel")
                {
                    continue;
                }

                var outfallFolder = Path.Combine(batchFolder, "Uitval");
                Directory.CreateDirectory(outfallFolder);
                // With Index 3 and FileName "brief.pdf" the copy is named "3. brief.pdf". A null
                // Index gives ". brief.pdf".
                var outfallPath = Path.Combine(outfallFolder, $"{batchItem.Index}. {batchItem.FileName}");

                if (!DiskFileStorageService.IsWithinFolder(outfallFolder, outfallPath))
                {
                    DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. " + IllegalCharacterConstants.IllegalCharactersMessage + " bestandsnaam: " + batchItem.FileName);
                    continue;
                }

                // WriteNewFileAsync refuses to overwrite. An outfall file that already exists
                // therefore ends up here as an IOException and is reported as an error.
                try
                {
                    await WriteNewFileAsync(outfallPath, sourceFile.FileContent);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren van het uitvalbestand, bestandsnaam: " + batchItem.FileName);
                    _logger.LogError(e, "An error occurred while trying to write an outfall file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                }
            }

            // The file folder is created only when an item reaches this point, so a batch in which
            // every item is skipped creates no file folder.
            Directory.CreateDirectory(folderRoot);

            // With no setting, Index 3, DossierDocumentId 17 and "brief.pdf", the builder uses the
            // default parts and "_" and produces "3_17_brief.pdf" in folderRoot.
            var destination = ExportFileNameBuilder.Build(folderRoot, command.Batch.ExportFileNameSetting, batchItem.Index, batchItem.DossierDocumentId, batchItem.FileName);
            // The original name is checked, and so is the built name, because a prefix, suffix or
            // id template can add characters the original did not contain. The within-folder check
            // is applied to the full destination.
            if (batchItem.FileName.IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0
                || Path.GetFileNameWithoutExtension(destination).IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0
                || !DiskFileStorageService.IsWithinFolder(folderRoot, destination))
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. " + IllegalCharacterConstants.IllegalCharactersMessage + " bestandsnaam: " + batchItem.FileName);
                continue;
            }

            // The limit applies to the full destination path, folders included. The message shows
            // the built name so that the user can see which part makes it too long.
            if (destination.Length > 400)
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. de bestandsnaam is te lang: " + batchItem.FileName + ", bestandsnaam export: " + Path.GetFileNameWithoutExtension(destination));
                continue;
            }

            // CreateNew means that two items producing the same name, or a file left by an earlier
            // run, raise an IOException here. The existing file is not overwritten.
            try
            {
                await WriteNewFileAsync(destination, sourceFile.FileContent);
            }
            catch (IOException e)
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren van het bestand, bestandsnaam: " + batchItem.FileName);
                _logger.LogError(e, "An error occurred while trying to write a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                DiskFileStorageService.AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Onvoldoende rechten om bestand te kopieren, bestandsnaam: " + batchItem.FileName);
                _logger.LogError(e, "An unauthorized access error occurred while trying to write a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
            }
        }

        // Files already written are left on disk when the collected errors are thrown.
        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }

        // The batch folder is returned, not the file folder, so the "Uitval" folder falls inside
        // the returned path as well.
        return new CreateExportBatchResponseDto
        {
            ExportBatchPath = batchFolder
        };
    }

    public async Task<CreateJsonBatchResponseDto> CreateExportBatchAsync(CreateJsonBatchCommand command)
    {
        // The same required-member checks as the file export are made, although the file folder
        // name is not used to build any path here.
        if (command.Batch == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch));
        }

        if (command.Batch.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.DossierId));
        }

        if (command.Batch.FolderRoot == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.FolderRoot));
        }

        if (command.Batch.FileFolderName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.FileFolderName));
        }

        if (command.Batch.BatchItems == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Batch.BatchItems));
        }

        var fileSettings = _fileSettings ?? throw new RequiredPropertyIsNullException(nameof(FileSettings));
        var virtualTenantId = command.Batch.VirtualTenantId ?? (await _signedInUserProvider.GetAsync()).Tenant.ExternalId;
        var exportsFolder = Path.Combine(fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        // Only FolderRoot comes from the request. The JSON folder under it has a fixed name.
        var folderRoot = Path.Combine(exportsFolder, command.Batch.FolderRoot);
        if (!DiskFileStorageService.IsWithinFolder(exportsFolder, folderRoot))
        {
            throw new ValidationException(new List<string> { "Er is een fout opgetreden tijdens het exporteren. De exportmap is ongeldig." });
        }

        var destinationFolder = Path.Combine(folderRoot, "JSON");
        Directory.CreateDirectory(destinationFolder);

        // Items without a DossierDocumentId are skipped without an error. Id 17 writes "17.json",
        // and WriteAllTextAsync replaces an existing file, unlike the file export.
        foreach (var jsonItem in command.Batch.BatchItems)
        {
            if (jsonItem.DossierDocumentId.HasValue)
            {
                await System.IO.File.WriteAllTextAsync(Path.Combine(destinationFolder, $"{jsonItem.DossierDocumentId}.json"), jsonItem.JsonData);
            }
        }

        // The batch folder is returned, and the JSON folder lies inside it.
        return new CreateJsonBatchResponseDto
        {
            JsonBatchPath = folderRoot
        };
    }

    public async Task DeleteFileAsync(Guid fileId)
    {
        // An unknown fileId is a no-op rather than an error.
        var databaseFile = await _repository.GetDatabaseFileAsync(fileId);

        if (databaseFile != null)
        {
            await _repository.DeleteFileAsync(databaseFile);
        }
    }

    public async Task DeleteFilesByFileIds(IEnumerable<Guid> fileIds)
    {
        await _repository.DeleteDatabaseFilesByFileIds(fileIds);
    }

    public async Task DeleteFilesByDossierId(int dossierId)
    {
        await _repository.DeleteDatabaseFilesByDossierId(dossierId);
    }

    /// <summary>
    /// The file handed in is a disk file: its extracted folder is zipped back into its path and
    /// the folder removed, as the disk storage does.
    /// </summary>
    public void Compress(DiskFile file)
    {
        // This derives the same sibling folder as extraction does: "/x/abc.zip" gives "/x/abc".
        var folderPath = Path.Combine(Path.GetDirectoryName(file.FullName)!, Path.GetFileNameWithoutExtension(file.FullName));

        // Re-zipping happens only when the extracted folder exists and the zip does not.
        // CreateFromDirectory throws if the destination file already exists.
        if (!Directory.Exists(folderPath) || System.IO.File.Exists(file.FullName))
        {
            return;
        }

        // Without the base directory, the folder's contents sit at the zip's root. The folder is
        // deleted only after the zip has been written.
        ZipFile.CreateFromDirectory(folderPath, file.FullName, CompressionLevel.Optimal, includeBaseDirectory: false);
        Directory.Delete(folderPath, true);
    }

    private static async Task WriteNewFileAsync(string path, byte[] content)
    {
        // FileMode.CreateNew throws an IOException when the path already exists, so this helper
        // never replaces a file.
        await using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write);
        await stream.WriteAsync(content);
    }
}
