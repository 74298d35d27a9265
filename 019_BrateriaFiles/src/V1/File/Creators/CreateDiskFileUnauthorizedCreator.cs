/*
 * Writes an upload made without a signed-in user to disk and returns an unsaved DiskFile that
 * points at it, with the tenant taken from an external tenant id in the request. Four required
 * fields are checked, the target path is computed, and the tenant is resolved through the
 * repository. Only when the tenant exists is the directory created and the upload streamed to
 * FilesRoot, external tenant id, dossier id, then file external id plus extension.
 */
using System.Globalization;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;
using Brateria.Files.Resources;

namespace Brateria.Files.V1.File.Creators;

/// <summary>
/// Creates the <see cref="DiskFile"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateDiskFileUnauthorizedCreator : ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DiskFile>
{
    private readonly FileSettings _fileSettings;
    private readonly ITenantRepository _tenantRepository;

    public CreateDiskFileUnauthorizedCreator(FileSettings fileSettings, ITenantRepository tenantRepository)
    {
        _fileSettings = fileSettings;
        _tenantRepository = tenantRepository;
    }

    /// <summary>
    /// Creates the <see cref="DiskFile"/>.
    /// </summary>
    /// <param name="source"><see cref="CreateOrUpdateFileUnauthorizedRequestDto"/>.</param>
    public async ValueTask<DiskFile> CreateAsync(CreateOrUpdateFileUnauthorizedRequestDto source)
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

        if (source.ExternalTenantId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        string fileExtension = Path.GetExtension(source.FormFile.FileName);
        // The tenant folder name comes straight from the request's external tenant id. Files
        // therefore land in the same tree as the signed-in variant, which uses the tenant's
        // ExternalId for that folder.
        string targetDir = Path.Combine(_fileSettings.FilesRoot, source.ExternalTenantId.Value.ToString(), source.DossierId.Value.ToString(CultureInfo.InvariantCulture));
        string newFullName = Path.Combine(targetDir, $"{source.FileExternalId}{fileExtension}");
        var tenant = await _tenantRepository.GetTenantByExternalTenantIdAsync(source.ExternalTenantId.Value);

        // This check comes before any disk access, so an unknown tenant leaves no directory or
        // file behind.
        if (tenant is null)
        {
            throw new NotSupportedException(ExceptionMessages.TenantWithIdDoesNotExist.FormatWith(source.ExternalTenantId.Value));
        }

        if (!Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }

        // FileMode.Create replaces an existing file of the same name. For example, a second upload
        // of G.pdf to dossier 42 for the same tenant overwrites the first.
        using (var fileStream = new FileStream(newFullName, FileMode.Create))
        {
            await source.FormFile.CopyToAsync(fileStream);
        }

        // TenantId is the internal Id from the lookup, while the folder path used the external id.
        // Id stays 0 because nothing is saved here.
        var destinationFile = new DiskFile
        {
            Id = 0,
            TenantId = tenant.Id,
            DossierId = source.DossierId.Value,
            FileExternalId = source.FileExternalId.Value,
            ContentType = source.FormFile.ContentType,
            Extension = fileExtension,
            FullName = newFullName
        };

        return destinationFile;
    }
}
