/*
 * Stores and retrieves files on local disk whose metadata lives in a repository keyed by external
 * id. Create and update calls build a DiskFile through an injected creator and persist it, lookups
 * map stored records to response DTOs, and deletes remove the physical file with a short retry
 * loop. GetFilePathAsync can unpack a stored zip into a sibling folder named after it, and
 * Compress packs that same folder back into the zip path, so the two work as a pair. Export
 * batches copy stored files into a per-tenant, per-dossier Exports tree, collect the problems for
 * each item and throw them together at the end.
 */
using System.Globalization;
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Constants;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.DbModel;
using Brateria.Files.Helpers;
using Brateria.Files.Providers;
using Brateria.Files.Repository;

namespace Brateria.Files.Services;

public class DiskFileStorageService : IFileStorageService
{
    private readonly IFileRepository _repository;
    /// <summary>
    /// Two creators turn the authorized and the unauthorized request DTO into a DiskFile; the
    /// create and update methods differ only in which of them they call.
    /// </summary>
    private readonly ICreator<CreateOrUpdateFileRequestDto, DiskFile> _createFileCreator;
    private readonly ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DiskFile> _createFileUnauthorizedCreator;
    private readonly ICreator<DiskFile, GetFileResponseDto> _getFileCreator;
    private readonly FileSettings _fileSettings;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly ILogger<DiskFileStorageService> _logger;

    public DiskFileStorageService(
        IFileRepository repository,
        ICreator<CreateOrUpdateFileRequestDto, DiskFile> createFileCreator,
        ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DiskFile> createFileUnauthorizedCreator,
        ICreator<DiskFile, GetFileResponseDto> getFileCreator,
        FileSettings fileSettings,
        ISignedInUserProvider signedInUserProvider,
        ILogger<DiskFileStorageService> logger)
    {
        _repository = repository;
        _createFileCreator = createFileCreator;
        _createFileUnauthorizedCreator = createFileUnauthorizedCreator;
        _getFileCreator = getFileCreator;
        _fileSettings = fileSettings;
        _signedInUserProvider = signedInUserProvider;
        _logger = logger;
    }

    /// <summary>
    /// An existing record is changed only when the new extension differs. For example, stored
    /// "a.pdf" and new ".docx" deletes the old .pdf from disk and updates the record. With the same
    /// extension nothing is written and the method returns.
    /// </summary>
    public async Task CreateOrUpdateFileAsync(CreateOrUpdateFileCommand command)
    {
        if (command.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File));
        }

        if (command.File.FileExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File.FileExternalId));
        }

        var dbFile = await _repository.GetDiskFileAsync(command.File.FileExternalId.Value);
        // The creator runs before the existence check, so it is called even when its result is
        // discarded because the extension matches.
        var newFile = await _createFileCreator.CreateAsync(command.File);

        if (dbFile != null)
        {
            if (dbFile.Extension != newFile.Extension)
            {
                // The stored file is removed first because a new extension gives the new file a
                // different path, and the old file would otherwise stay on disk.
                if (System.IO.File.Exists(dbFile.FullName))
                {
                    System.IO.File.Delete(dbFile.FullName);
                }

                await _repository.UpdateFileAsync(newFile);
            }
            return;
        }

        await _repository.CreateFileAsync(newFile);
    }

    /// <summary>
    /// Same flow as CreateOrUpdateFileAsync, but the DiskFile is built by the creator for
    /// unauthorized requests.
    /// </summary>
    public async Task CreateOrUpdateFileUnauthorizedAsync(CreateOrUpdateFileUnauthorizedCommand command)
    {
        if (command.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File));
        }

        if (command.File.FileExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.File.FileExternalId));
        }

        var dbFile = await _repository.GetDiskFileAsync(command.File.FileExternalId.Value);
        var newFile = await _createFileUnauthorizedCreator.CreateAsync(command.File);

        if (dbFile != null)
        {
            if (dbFile.Extension != newFile.Extension)
            {
                if (System.IO.File.Exists(dbFile.FullName))
                {
                    System.IO.File.Delete(dbFile.FullName);
                }

                await _repository.UpdateFileAsync(newFile);
            }
            return;
        }

        await _repository.CreateFileAsync(newFile);
    }

    public async Task<GetFileResponseDto?> GetFileAsync(GetFileByExternalIdQuery query)
    {
        if (query.ExternalId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(query.ExternalId));
        }

        var dbFile = await _repository.GetDiskFileAsync(query.ExternalId.Value);
        // An unknown external id yields null here rather than an exception, unlike
        // GetFilePathAsync.
        return dbFile == null ? null : await _getFileCreator.CreateAsync(dbFile);
    }

    /// <summary>
    /// Returns the stored path, or with shouldExtract the folder next to the zip named after it
    /// without its extension. For example, "/r/t/5/doc.zip" extracts to "/r/t/5/doc". A missing
    /// record or a null FullName throws.
    /// </summary>
    public async Task<string> GetFilePathAsync(Guid fileId, bool shouldExtract = false)
    {
        var dbFile = await _repository.GetDiskFileAsync(fileId);

        if (dbFile == null)
        {
            throw new RequiredPropertyIsNullException(nameof(DiskFile));
        }

        if (dbFile.FullName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(dbFile.FullName));
        }

        if (shouldExtract)
        {
            var zipPath = dbFile.FullName;
            var extractFolder = Path.GetDirectoryName(zipPath);

            if (extractFolder == null)
            {
                throw new RequiredPropertyIsNullException("folderPath");
            }
            var extractPath = Path.Combine(extractFolder, Path.GetFileNameWithoutExtension(zipPath));

            // A leftover extract folder is removed only when the zip is still present, because
            // ExtractToDirectory would fail on files that already exist.
            if (Path.Exists(zipPath) && Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }

            // If the zip is already gone, the existing folder is returned untouched, on the
            // assumption that it was extracted earlier.
            if (Path.Exists(zipPath))
            {
                ZipFile.ExtractToDirectory(zipPath, extractPath);
                // The zip is deleted after extraction, so the folder becomes the only copy until
                // Compress recreates the zip.
                System.IO.File.Delete(zipPath);

                // Only the first match in the whole tree is unpacked, into a sibling folder named
                // after it, and that inner zip is then deleted. Any further matches stay packed.
                var nestedZip = Directory.EnumerateFiles(
                    extractPath,
                    "Z.zip",
                    SearchOption.AllDirectories).FirstOrDefault();

                if (nestedZip != null)
                {
                    var zipDir = Path.GetDirectoryName(nestedZip);
                    var destZipDir = zipDir != null ? Path.Combine(zipDir, Path.GetFileNameWithoutExtension(nestedZip)) : null;

                    ZipFile.ExtractToDirectory(nestedZip, destZipDir!);
                    System.IO.File.Delete(nestedZip);
                }
            }

            return extractPath;
        }

        return dbFile.FullName;
    }

    /// <summary>
    /// Copies each batch item's stored file into
    /// FilesRoot/tenant/dossier/Exports/FolderRoot/FileFolderName and returns the FolderRoot path.
    /// Each per-item failure is recorded and skipped, and all messages are thrown together as one
    /// ValidationException after the loop. Files copied before that throw stay on disk.
    /// </summary>
    public async Task<CreateExportBatchResponseDto> CreateExportBatchAsync(CreateExportBatchCommand command)
    {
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

        // Stored records are fetched in one call for all requested external ids. Ids with no
        // record are reported per item below.
        var dbFiles = await _repository.GetDiskFilesAsync(command.Batch.BatchItems.Keys.ToList());
        // An explicit virtual tenant wins. Otherwise the signed-in user's tenant decides the root
        // folder.
        var virtualTenantId = command.Batch.VirtualTenantId ?? (await _signedInUserProvider.GetAsync()).Tenant.ExternalId;
        var errors = new List<string>();

        var exportsFolder = Path.Combine(_fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        var batchFolder = Path.Combine(exportsFolder, command.Batch.FolderRoot);
        // Both FolderRoot and FileFolderName come from the caller, so each is checked to resolve
        // inside its parent. A value such as "../x" would otherwise write outside the dossier's
        // Exports folder.
        if (!IsWithinFolder(exportsFolder, batchFolder) || !IsWithinFolder(batchFolder, Path.Combine(batchFolder, command.Batch.FileFolderName)))
        {
            throw new ValidationException(new List<string> { "Er is een fout opgetreden tijdens het exporteren. De exportmap is ongeldig." });
        }

        // ToDictionary throws if the repository returns two records with the same external id.
        var filesByExternalId = dbFiles.ToDictionary(file => file.FileExternalId);
        foreach (var entry in command.Batch.BatchItems)
        {
            var fileExternalId = entry.Key;
            var batchItem = entry.Value;

            if (batchItem.FileName == null)
            {
                AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Een bestandsnaam ontbreekt.");
                continue;
            }

            if (!filesByExternalId.TryGetValue(fileExternalId, out var sourceDiskFile))
            {
                var missingFileMessage = "Er is een fout opgetreden tijdens het exporteren. Het bronbestand kon niet worden gevonden, bestandsnaam: " + batchItem.FileName;
                AddError(errors, missingFileMessage);
                _logger.LogError("Missing source file while exporting dossier {DossierId}, documentId: {DocumentId}, fileExternalId: {FileExternalId}, filename: {FileName}", command.Batch.DossierId, batchItem.DossierDocumentId, fileExternalId, batchItem.FileName);
                continue;
            }

            // Items flagged as removed are skipped silently with no error. A null flag counts as
            // not removed.
            if (batchItem.IsRemoved != true)
            {
                // Rejected or returned documents are exported only into the folder named
                // "Origineel". There they are also copied into the "Uitval" folder under the batch
                // root before the normal copy below runs.
                if (batchItem.DocumentState is DocumentState.Rejected or DocumentState.Returned)
                {
                    if (command.Batch.FileFolderName != "Origineel")
                    {
                        continue;
                    }

                    var outfallFolder = Path.Combine(_fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports", command.Batch.FolderRoot, "Uitval");
                    Directory.CreateDirectory(outfallFolder);
                    // The outfall name prefixes the batch index. For example, index 3 and
                    // "scan.pdf" give "3. scan.pdf".
                    var outfallPath = Path.Combine(outfallFolder, $"{batchItem.Index}. {batchItem.FileName}");

                    if (!IsWithinFolder(outfallFolder, outfallPath))
                    {
                        var invalidOutfallMessage = "Er is een fout opgetreden tijdens het exporteren. " + IllegalCharacterConstants.IllegalCharactersMessage + " bestandsnaam: " + batchItem.FileName;
                        AddError(errors, invalidOutfallMessage);
                        _logger.LogError("An error occurred while trying to copy an outfall file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, invalidOutfallMessage);
                        continue;
                    }

                    try
                    {
                        // This Copy overload does not overwrite, so an existing outfall file
                        // surfaces as an IOException and becomes an error message.
                        System.IO.File.Copy(sourceDiskFile.FullName, outfallPath);
                    }
                    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                    {
                        var outfallCopyError = "Er is een fout opgetreden tijdens het exporteren van het uitvalbestand, bestandsnaam: " + batchItem.FileName;
                        AddError(errors, outfallCopyError);
                        _logger.LogError(e, "An error occurred while trying to copy an outfall file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                    }
                }

                var folderRoot = Path.Combine(_fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports", command.Batch.FolderRoot, command.Batch.FileFolderName);
                // The target folder is created before the file name is validated, so it exists
                // even when every item fails.
                Directory.CreateDirectory(folderRoot);

                // The raw name is checked first. The built name is checked again below because the
                // builder can add the index or document id.
                if (batchItem.FileName.IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0)
                {
                    var invalidFilenameMessage = "Er is een fout opgetreden tijdens het exporteren. " + IllegalCharacterConstants.IllegalCharactersMessage + " bestandsnaam: " + batchItem.FileName;
                    AddError(errors, invalidFilenameMessage);
                    _logger.LogError("An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, invalidFilenameMessage);
                    continue;
                }

                // Building the name can prefix the index or document id according to
                // ExportFileNameSetting.
                var destination = ExportFileNameBuilder.Build(folderRoot, command.Batch.ExportFileNameSetting, batchItem.Index, batchItem.DossierDocumentId, batchItem.FileName);
                // The containment check catches names that resolve outside the target folder even
                // without illegal characters.
                if (Path.GetFileNameWithoutExtension(destination).IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0 || !IsWithinFolder(folderRoot, destination))
                {
                    var invalidFilenameMessage = "Er is een fout opgetreden tijdens het exporteren. " + IllegalCharacterConstants.IllegalCharactersMessage + " bestandsnaam: " + batchItem.FileName;
                    AddError(errors, invalidFilenameMessage);
                    _logger.LogError("An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, Path.GetFileNameWithoutExtension(destination), invalidFilenameMessage);
                    continue;
                }

                var destinationFileNoExtension = Path.GetFileNameWithoutExtension(destination);

                // The limit applies to the full destination path, not just the file name.
                if (destination.Length > 400)
                {
                    var tooLongFilenameMessage = "Er is een fout opgetreden tijdens het exporteren. de bestandsnaam is te lang: " + batchItem.FileName + ", bestandsnaam export: " + destinationFileNoExtension;
                    AddError(errors, tooLongFilenameMessage);
                    _logger.LogError("An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, tooLongFilenameMessage);
                    continue;
                }
                
                // Overwrite is false, so a duplicate export name is reported through the
                // file-exists branch instead of replacing an earlier copy.
                try
                {
                    System.IO.File.Copy(sourceDiskFile.FullName, destination, false);
                }
                catch (PathTooLongException e)
                {
                    AddError(errors, "Er is een fout opgetreden tijdens het exporteren. De bestandsnaam is te lang, bestandsnaam: " + batchItem.FileName + ", bestandsnaam export: " + destinationFileNoExtension);
                    _logger.LogError(e, "An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                }
                catch (IOException e) when ((e.HResult & 0xFFFF) == 0x50) // ERROR_FILE_EXISTS
                {
                    AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Er is mogelijk al een bestand met dezelfde naam, bestandsnaam: " + batchItem.FileName);
                    _logger.LogError(e, "An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}, File already exists.", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                }
                catch (IOException e) when ((e.HResult & 0xFFFF) == 0x20) // ERROR_SHARING_VIOLATION
                {
                    AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Het bestand is mogelijk in gebruik door een ander proces, bestandsnaam: " + batchItem.FileName);
                    _logger.LogError(e, "An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}, Sharing violation (file may be in use by another process)", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                }
                catch (IOException e)
                {
                    AddError(errors, "Er is een fout opgetreden tijdens het exporteren van het bestand, bestandsnaam: " + batchItem.FileName);
                    _logger.LogError(e, "An error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}, errorCode: {ErrorCode}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message, e.HResult & 0xFFFF);
                }
                catch (UnauthorizedAccessException e)
                {
                    AddError(errors, "Er is een fout opgetreden tijdens het exporteren. Onvoldoende rechten om bestand te kopieren, bestandsnaam: " + batchItem.FileName);
                    _logger.LogError(e, "An unauthorized access error occurred while trying to copy a file from an export batch in dossier: {DossierId}, documentId: {DocumentId}, filename: {FileName}, message: {Message}", command.Batch.DossierId, batchItem.DossierDocumentId, batchItem.FileName, e.Message);
                }
            }
        }

        // Errors were deduplicated by AddError, so identical messages from several items appear
        // once.
        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }

        // The returned path is the batch root, not the FileFolderName subfolder, so callers get
        // the folder that holds the "Uitval" folder too.
        return new CreateExportBatchResponseDto()
        {
            ExportBatchPath = Path.Combine(_fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports", command.Batch.FolderRoot)
        };
    }

    /// <summary>
    /// Overload for JSON batches that writes one file per item into FolderRoot/JSON and returns the
    /// FolderRoot path. Unlike the file export, it has no per-item error collection, so a write
    /// failure propagates at once.
    /// </summary>
    public async Task<CreateJsonBatchResponseDto> CreateExportBatchAsync(CreateJsonBatchCommand command)
    {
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

        var virtualTenantId = command.Batch.VirtualTenantId ?? (await _signedInUserProvider.GetAsync()).Tenant.ExternalId;
        var folderRoot = Path.Combine(
            _fileSettings.FilesRoot,
            virtualTenantId.ToString(),
            command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")),
            "Exports",
            command.Batch.FolderRoot);
        // The parent of FolderRoot/JSON is FolderRoot itself, so this checks that FolderRoot stays
        // within the dossier's Exports folder.
        var exportsFolder = Path.GetDirectoryName(Path.Combine(folderRoot, "JSON"))!;
        if (!IsWithinFolder(Path.Combine(_fileSettings.FilesRoot, virtualTenantId.ToString(), command.Batch.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports"), exportsFolder))
        {
            throw new ValidationException(new List<string> { "Er is een fout opgetreden tijdens het exporteren. De exportmap is ongeldig." });
        }
        var destinationFolder = Path.Combine(folderRoot, "JSON");
        Directory.CreateDirectory(destinationFolder);

        foreach (var jsonItem in command.Batch.BatchItems)
        {
            // Items without a document id are skipped. For example, id 42 writes "42.json", and
            // WriteAllTextAsync replaces a file of that name if one exists.
            if (jsonItem.DossierDocumentId.HasValue)
            {
                var fileName = $"{jsonItem.DossierDocumentId}.json";
                await System.IO.File.WriteAllTextAsync(Path.Combine(destinationFolder, fileName), jsonItem.JsonData);
            }
        }

        return new CreateJsonBatchResponseDto()
        {
            JsonBatchPath = folderRoot
        };
    }

    /// <summary>
    /// The record is removed even when the file could not be deleted, because the retry helper logs
    /// IO failures instead of throwing.
    /// </summary>
    public async Task DeleteFileAsync(Guid fileId)
    {
        var diskFile = await _repository.GetDiskFileAsync(fileId);

        if (diskFile != null)
        {
            await DeleteFileWithRetryAsync(diskFile.FullName);
            await _repository.DeleteFileAsync(diskFile);
        }
    }

    /// <summary>
    /// Only the files on disk are deleted here; no repository delete is called, so the records
    /// remain.
    /// </summary>
    public async Task DeleteFilesByFileIds(IEnumerable<Guid> fileIds)
    {
        var diskFiles = await _repository.GetDiskFilesAsync(fileIds);
        foreach (var file in diskFiles)
        {
            await DeleteFileWithRetryAsync(file.FullName);
        }
    }

    /// <summary>
    /// Same as DeleteFilesByFileIds but selects the files by dossier. The records are left in
    /// place.
    /// </summary>
    public async Task DeleteFilesByDossierId(int dossierId)
    {
        var diskFiles = await _repository.GetDiskFilesByDossierIdAsync(dossierId);
        foreach (var file in diskFiles)
        {
            await DeleteFileWithRetryAsync(file.FullName);
        }
    }

    /// <summary>
    /// Tries up to three times, waiting baseDelayMs * 2^(attempt-1) between tries: 100 ms after the
    /// first and 200 ms after the second. A third IOException is only logged. A missing file counts
    /// as success, and exceptions other than IOException propagate.
    /// </summary>
    private async Task DeleteFileWithRetryAsync(string filePath)
    {
        const int maxRetryAttempts = 3;
        const int baseDelayMs = 100;

        for (var attempt = 1; attempt <= maxRetryAttempts; attempt++)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    // FileShare.None makes the open fail with an IOException while another handle
                    // is open, which sends control to the retry path before Delete is attempted.
                    using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // Intentionally empty - we're just opening the stream to check if the file is locked
                    }
                    System.IO.File.Delete(filePath);
                }
                break;
            }
            catch (IOException e)
            {
                if (attempt == maxRetryAttempts)
                {
                    _logger.LogError(e, "File {FileName} could not be deleted after {Attempts} attempts: {Message}.", filePath, maxRetryAttempts, e.Message);
                }
                else
                {
                    var delayMs = baseDelayMs * (int)Math.Pow(2, attempt - 1);
                    _logger.LogWarning(e, "File {FileName} could not be deleted on attempt {Attempt}: {Message}. Retrying in {Delay}ms.", filePath, attempt, e.Message, delayMs);
                    await Task.Delay(delayMs);
                }
            }
        }
    }

    /// <summary>
    /// Both paths are made absolute and lose any trailing separator. Then the path must equal the
    /// base or start with the base plus a separator. For example, base "/e/Exports" accepts
    /// "/e/Exports/a" but rejects "/e/ExportsX" and "/e/Exports/../x". The comparison is ordinal,
    /// so it is case-sensitive.
    /// </summary>
    internal static bool IsWithinFolder(string baseFolder, string path)
    {
        var fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseFolder));
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        return string.Equals(fullPath, fullBase, StringComparison.Ordinal)
            || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Blank messages are dropped. The rest are trimmed and added only if not already present, so "
    /// A " and "A" produce one entry.
    /// </summary>
    internal static void AddError(List<string> errors, string errorMessage)
    {
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return;
        }

        var normalizedErrorMessage = errorMessage.Trim();
        if (!errors.Contains(normalizedErrorMessage, StringComparer.Ordinal))
        {
            errors.Add(normalizedErrorMessage);
        }
    }

    /// <summary>
    /// Packs the folder that GetFilePathAsync extracts to back into the zip path. It does nothing
    /// if the folder is missing or the zip already exists, so an existing zip is never overwritten.
    /// </summary>
    public void Compress(DiskFile file)
    {
        var folderPath = Path.Combine(Path.GetDirectoryName(file.FullName)!, Path.GetFileNameWithoutExtension(file.FullName));
        var zipPath = file.FullName;

        if (!Directory.Exists(folderPath) || System.IO.File.Exists(zipPath))
        {
            return;
        }

        try
        {
            // includeBaseDirectory false places the entries at the zip root, so extracting into
            // the folder named after the zip restores the same layout.
            ZipFile.CreateFromDirectory(folderPath, zipPath, CompressionLevel.Optimal, includeBaseDirectory: false);
        }
        catch (IOException e)
        {
            _logger.LogError(e, "Error occurred while compressing folder {FolderPath} to {ZipPath} with id = {Id}.", folderPath, zipPath, file.Id);
            // A failed compression leaves the folder in place and skips the deletion, so the data
            // stays on disk.
            return;
        }

        try
        {
            // The folder is deleted only after the zip was written. Deletion failures are logged
            // and both copies remain.
            Directory.Delete(folderPath, true);
        }
        catch (IOException e)
        {
            _logger.LogError(e, "Error occurred while deleting folder {FolderPath} after compressing to {ZipPath} with id = {Id}. Keeping the zip to avoid data loss.", folderPath, zipPath, file.Id);
        }
        catch (UnauthorizedAccessException e)
        {
            _logger.LogError(e, "No access while deleting folder {FolderPath} after compressing to {ZipPath} with id = {Id}. Keeping the zip to avoid data loss.", folderPath, zipPath, file.Id);
        }
    }
}
