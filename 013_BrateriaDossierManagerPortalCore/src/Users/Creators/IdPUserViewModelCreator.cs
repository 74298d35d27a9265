/*
 * Builds an IdPUserViewModel from an identity-provider user response after confirming that its
 * user name, external user id and tenant id are present.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
internal sealed class IdPUserViewModelCreator : ICreator<IdPUserResponseDto, IdPUserViewModel>
{
    public ValueTask<IdPUserViewModel> CreateAsync(IdPUserResponseDto source)
    {
        // Checks run in order, so the first missing property is the one named in the exception; a
        // response lacking both UserName and ExternalUserId reports UserName.
        if (source.UserName is null) throw new RequiredPropertyIsNullException(nameof(source.UserName));
        if (!source.ExternalUserId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.ExternalUserId));
        if (!source.IdpTenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IdpTenantId));
        // ExternalUserId is unwrapped with .Value while IdpTenantId is passed on as the nullable
        // value itself; the checks above ensure both hold a value here.
        return new ValueTask<IdPUserViewModel>(new IdPUserViewModel
        {
            UserName = source.UserName,
            ExternalUserId = source.ExternalUserId.Value,
            IdpTenantId = source.IdpTenantId
        });
    }
}
