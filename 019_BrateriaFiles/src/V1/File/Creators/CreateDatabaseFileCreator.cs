/*
 * Builds an unsaved DatabaseFile entity from an upload by the signed-in user, with the file bytes
 * stored in the entity itself. Three required request fields are checked first. The tenant then
 * comes from the signed-in user, and the whole upload is buffered into memory as a byte array.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;

namespace Brateria.Files.V1.File.Creators;

/// <summary>
/// Creates the <see cref="DatabaseFile"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateDatabaseFileCreator : ICreator<CreateOrUpdateFileRequestDto, DatabaseFile>
{
    private readonly ISignedInUserProvider _signedInUserProvider;

    public CreateDatabaseFileCreator(ISignedInUserProvider signedInUserProvider)
    {
        _signedInUserProvider = signedInUserProvider;
    }

    /// <summary>
    /// Creates the <see cref="DatabaseFile"/>.
    /// </summary>
    /// <param name="source"><see cref="CreateOrUpdateFileRequestDto"/>.</param>
    public async ValueTask<DatabaseFile> CreateAsync(CreateOrUpdateFileRequestDto source)
    {
        // These checks run before any other work. A request missing any of the three fields throws
        // RequiredPropertyIsNullException without reading the user or the upload.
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

        var user = await _signedInUserProvider.GetAsync();
        byte[] fileContent;

        // The entire upload is copied into memory synchronously, so memory use grows with the file
        // size. ToArray returns a separate array that stays valid after the stream is disposed.
        using (var memoryStream = new MemoryStream())
        {
            source.FormFile.CopyTo(memoryStream);
            fileContent = memoryStream.ToArray();
        }

        // Id is set to 0 and nothing is saved here. TenantId comes from the user, not the request.
        // Extension keeps the leading dot: "scan.pdf" gives ".pdf", and a name with no dot gives
        // an empty string.
        var destinationFile = new DatabaseFile
        {
            Id = 0,
            TenantId = user.TenantId,
            DossierId = source.DossierId.Value,
            FileExternalId = source.FileExternalId.Value,
            ContentType = source.FormFile.ContentType,
            Extension = Path.GetExtension(source.FormFile.FileName),
            FileContent = fileContent
        };

        return destinationFile;
    }
}
