/*
 * Turns a system-file upload into a DiskSystemFile entity and writes the uploaded content to disk
 * as a side effect. CreateAsync requires a form file and an external file id, and it takes the
 * tenant from the signed-in user. It stores the file as SystemFilesRoot/tenant external id/file
 * external id plus the original extension, overwriting any existing file of that name. The
 * returned entity records where the bytes went, and saving the entity is left to the caller.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.SystemFile.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.SystemFile.Creators;

[ScopedLifetime]
internal sealed class CreateDiskSystemFileCreator : ICreator<CreateSystemFileRequestDto, DiskSystemFile>
{
    //
    // FIELDS
    //

    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly FileSettings _fileSettings;


    //
    // CONSTRUCTOR
    //

    public CreateDiskSystemFileCreator(ISignedInUserProvider signedInUserProvider,
                                       FileSettings fileSettings)
    {
        _signedInUserProvider = signedInUserProvider;
        _fileSettings = fileSettings;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <inheritdoc />
    public async ValueTask<DiskSystemFile> CreateAsync(CreateSystemFileRequestDto source)
    {
        if (source.FormFile is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FormFile));
        }

        if (!source.FileExternalId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileExternalId));
        }

        // Get the signed in user, because the tenant id needs to be the tenant id of the signed in user
        DbModel.User signedInUser = await _signedInUserProvider.GetAsync();

        // Generate new GUID id, because this table case IDENTITY_INSERT is OFF.
        Guid fileId = Guid.NewGuid();

        // The extension keeps its leading dot and its original case from the client's file name;
        // for example, "logo.PNG" gives ".PNG".
        string fileExtension = Path.GetExtension(source.FormFile.FileName);

        // Construct filesystem path logic
        string tenantFolderName = Path.Combine(_fileSettings.SystemFilesRoot, signedInUser.Tenant.ExternalId.ToString());
        // The file is named by FileExternalId rather than fileId; for example, external id X with
        // ".png" becomes X.png inside the tenant folder.
        string newFullName = Path.Combine(tenantFolderName, $"{source.FileExternalId}{fileExtension}");

        if (!Directory.Exists(tenantFolderName))
        {
            Directory.CreateDirectory(tenantFolderName);
        }

        // FileMode.Create truncates any existing file with this name. The using block closes the
        // stream, so the content is flushed before the entity is returned.
        using (var fileStream = new FileStream(newFullName, FileMode.Create))
        {
            await source.FormFile.CopyToAsync(fileStream);
        }

        // Id is the fresh GUID, separate from ExternalId. TenantId is the user's internal tenant
        // key, while the folder name uses the tenant's external id.
        return new DiskSystemFile
        {
            Id = fileId,
            ExternalId = source.FileExternalId.Value,
            TenantId = signedInUser.TenantId,
            ContentType = source.FormFile.ContentType,
            Extension = fileExtension,
            FullName = newFullName
        };
    }
}
