using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.User.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;
using Brateria.Files.Resources;

namespace Brateria.Files.V1.User.Creators;

[ScopedLifetime]
internal sealed class CreateUserCreator : ICreator<CreateUserRequestDto, DbModel.User>
{
    //
    // FIELDS
    //

    private readonly ITenantRepository _tenantRepository;


    //
    // CONSTRUCTOR
    //

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tenantRepository">Tenant repository.</param>
    public CreateUserCreator(ITenantRepository tenantRepository)
    {
        _tenantRepository = tenantRepository;
    }


    //
    // INTERFACE IMPLEMENTATIONS
    //

    /// <summary>
    /// Creates an instance of <see cref="DbModel.User"/> with the data from the provided request dto.
    /// </summary>
    /// <param name="source">Source object.</param>
    /// <returns>New instance of <see cref="DbModel.User"/>.</returns>
    /// <exception cref="NotSupportedException">Thrown when the specified tenant doesn't exist.</exception>
    public async ValueTask<DbModel.User> CreateAsync(CreateUserRequestDto source)
    {
        if (!source.ExternalUserId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalUserId));
        }

        if (!source.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalTenantId));
        }

        // The tenant must already exist, because users are only created under a known tenant.
        DbModel.Tenant? tenant = await _tenantRepository.GetTenantByExternalTenantIdAsync(source.ExternalTenantId.Value);
        if (tenant is null)
        {
            // A missing tenant surfaces as NotSupportedException, not as a required-property
            // error.
            throw new NotSupportedException(ExceptionMessages.TenantWithIdDoesNotExist.FormatWith(source.ExternalTenantId.Value));
        }

        // TenantId takes the internal tenant Id, not the external one. Id 0 leaves the real id to
        // CreateUserAsync.
        return new DbModel.User
        {
            Id = 0,
            ExternalId = source.ExternalUserId.Value,
            TenantId = tenant.Id
        };
    }
}
