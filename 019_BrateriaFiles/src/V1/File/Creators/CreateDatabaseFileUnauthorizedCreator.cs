/*
 * Builds an unsaved DatabaseFile for a request with no signed-in user, taking the tenant from an
 * external tenant id in the request. It checks four required fields, resolves the tenant through
 * the repository, then buffers the upload into memory as the file content. Apart from how the
 * tenant is found, the steps match the signed-in variant.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;
using Brateria.Files.Resources;

namespace Brateria.Files.V1.File.Creators;

/// <summary>
/// Creates the <see cref="DatabaseFile"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateDatabaseFileUnauthorizedCreator : ICreator<CreateOrUpdateFileUnauthorizedRequestDto, DatabaseFile>
{
    private readonly ITenantRepository _tenantRepository;

    public CreateDatabaseFileUnauthorizedCreator(ITenantRepository tenantRepository)
    {
        _tenantRepository = tenantRepository;
    }

    /// <summary>
    /// Creates the <see cref="DatabaseFile"/>.
    /// </summary>
    /// <param name="source"><see cref="CreateOrUpdateFileUnauthorizedRequestDto"/>.</param>
    public async ValueTask<DatabaseFile> CreateAsync(CreateOrUpdateFileUnauthorizedRequestDto source)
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

        // ExternalTenantId takes the place of the signed-in user as the source of the tenant, so
        // it is required as well.
        if (source.ExternalTenantId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        // The tenant lookup runs only after all four fields pass, so a request with a missing
        // field never reaches the repository.
        var tenant = await _tenantRepository.GetTenantByExternalTenantIdAsync(source.ExternalTenantId.Value);

        // An unknown external tenant id stops creation with NotSupportedException before the
        // upload is read. The exception message is formatted with that id.
        if (tenant is null)
        {
            throw new NotSupportedException(ExceptionMessages.TenantWithIdDoesNotExist.FormatWith(source.ExternalTenantId.Value));
        }

        byte[] fileContent;

        using (var memoryStream = new MemoryStream())
        {
            source.FormFile.CopyTo(memoryStream);
            fileContent = memoryStream.ToArray();
        }

        // TenantId holds the internal Id of the tenant found by the lookup, not the external id
        // from the request.
        var destinationFile = new DatabaseFile
        {
            Id = 0,
            TenantId = tenant.Id,
            DossierId = source.DossierId.Value,
            FileExternalId = source.FileExternalId.Value,
            ContentType = source.FormFile.ContentType,
            Extension = Path.GetExtension(source.FormFile.FileName),
            FileContent = fileContent
        };

        return destinationFile;
    }
}
