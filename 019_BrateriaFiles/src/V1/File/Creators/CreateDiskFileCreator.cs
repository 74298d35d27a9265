/*
 * Writes an upload by the signed-in user to disk and returns an unsaved DiskFile entity that
 * points at the written file. After three required fields are checked, the target path is built
 * from FilesRoot, the tenant's external id, the dossier id, and the file external id plus the
 * upload's extension. The directory is created when absent, the upload is streamed into the file,
 * and the entity records that full path.
 */
using System.Globalization;

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.File.Creators;

/// <summary>
/// Creates the <see cref="DiskFile"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateDiskFileCreator : ICreator<CreateOrUpdateFileRequestDto, DiskFile>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly FileSettings _fileSettings;

    public CreateDiskFileCreator(ISignedInUserProvider signedInUserProvider, FileSettings fileSettings)
    {
        _signedInUserProvider = signedInUserProvider;
        _fileSettings = fileSettings;
    }

    /// <summary>
    /// Creates the <see cref="DiskFile"/>.
    /// </summary>
    /// <param name="source"><see cref="CreateOrUpdateFileRequestDto"/>.</param>
    public async ValueTask<DiskFile> CreateAsync(CreateOrUpdateFileRequestDto source)
    {
        if (source.DossierId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierId));
        }

        if (source.FileExternalId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileExternalId));
        }

        if (source.FormFile is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FormFile));
        }

        var signedInUser = await _signedInUserProvider.GetAsync();
        string fileExtension = Path.GetExtension(source.FormFile.FileName);
        // For example, with FilesRoot "/files", dossier 42, file external id G and upload
        // "scan.pdf", the file is written to "/files/<tenant external id>/42/G.pdf".
        string targetDir = Path.Combine(_fileSettings.FilesRoot, signedInUser.Tenant.ExternalId.ToString(), source.DossierId.Value.ToString(CultureInfo.InvariantCulture));
        string newFullName = Path.Combine(targetDir, $"{source.FileExternalId}{fileExtension}");

        // CreateDirectory also creates any missing parent folders, so the first upload for a
        // tenant or dossier builds the whole folder tree.
        if (!Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }

        // FileMode.Create overwrites an existing file. A second upload with the same external id
        // and extension for a dossier replaces the earlier content on disk.
        using (var fileStream = new FileStream(newFullName, FileMode.Create))
        {
            await source.FormFile.CopyToAsync(fileStream);
        }

        // The folder uses the tenant's external id, while the entity stores the internal TenantId.
        // Id stays 0 because no record is saved here.
        var destinationFile = new DiskFile
        {
            Id = 0,
            TenantId = signedInUser.TenantId,
            DossierId = source.DossierId.Value,
            FileExternalId = source.FileExternalId.Value,
            ContentType = source.FormFile.ContentType,
            Extension = fileExtension,
            FullName = newFullName
        };

        return destinationFile;
    }
}
