using System.Security.Claims;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Constants;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUserClaimsByUsernameAndIdPTenantId;

/// <summary>
/// Builds the claims of a user that an external system names by user name and identity-provider
/// tenant, optionally in one virtual tenant. An unknown tenant or user name fails in the
/// repository.
/// </summary>
internal sealed class GetUserClaimsByUsernameAndIdPTenantIdQueryHandler : IRequestHandler<GetUserClaimsByUsernameAndIdPTenantIdQuery, GetUserClaimsByUsernameAndIdPTenantIdResponseDto>
{
    private readonly IUserRepository _repository;
    private readonly ILogger<GetUserClaimsByUsernameAndIdPTenantIdQueryHandler> _logger;

    public GetUserClaimsByUsernameAndIdPTenantIdQueryHandler(IUserRepository repository, ILogger<GetUserClaimsByUsernameAndIdPTenantIdQueryHandler> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<GetUserClaimsByUsernameAndIdPTenantIdResponseDto> Handle(GetUserClaimsByUsernameAndIdPTenantIdQuery request, CancellationToken cancellationToken)
    {
        if (request.User is null)
            throw new RequiredPropertyIsNullException(nameof(request.User));

        if (request.User.EXTSYS_Username is null)
            throw new RequiredPropertyIsNullException(nameof(request.User.EXTSYS_Username));

        var idPUser = await _repository.GetUserByUsernameAndIdPTenantId(request.User.EXTSYS_Username, request.User.EXTSYS_IdPTenantId, request.User.EXTSYS_VirtualTenantId);

        // With a virtual tenant only the login's accounts in that tenant are loaded, so the active
        // one of them is used; without one, the login's current account.
        var user = request.User.EXTSYS_VirtualTenantId is null
            ? idPUser.CurrentUser
            : idPUser.Users.FirstOrDefault(u => u.IsActive);

        // The same claim types the internal token carries, so the claims transformation and the
        // signed-in user provider read them alike.
        var claims = new List<Claim>
        {
            new(CustomClaimConstants.IdentityProviderTenantId, request.User.EXTSYS_IdPTenantId.ToString()),
            new(CustomClaimConstants.UserUniqueIdentifier, idPUser.UserUniqueIdentifier),
            new(CustomClaimConstants.UserName, idPUser.UserName)
        };

        foreach (var group in request.User.EXTSYS_Groups ?? [])
        {
            claims.Add(new Claim(CustomClaimConstants.Groups, group));
        }

        if (user != null)
        {
            claims.Add(new Claim(CustomClaimConstants.UserExternalId, user.Id.ToString()));
            claims.Add(new Claim(CustomClaimConstants.VirtualTenantId, user.VirtualTenantId.ToString()));

            if (user.IsTenantAdministrator)
                claims.Add(new Claim(ClaimTypes.Role, CustomRoleConstants.IsTenantAdministrator));
            if (user.IsTenantCoordinator)
                claims.Add(new Claim(ClaimTypes.Role, CustomRoleConstants.IsTenantCoordinator));
            if (user.IsTenantHandler)
                claims.Add(new Claim(ClaimTypes.Role, CustomRoleConstants.IsTenantHandler));
            if (user.IsReadOnly)
                claims.Add(new Claim(ClaimTypes.Role, CustomRoleConstants.IsReadOnly));
        }
        else
        {
            _logger.LogWarning("No active user account found for login {IdPUserId} in virtual tenant {VirtualTenantId}.", idPUser.Id, request.User.EXTSYS_VirtualTenantId);
        }

        return new GetUserClaimsByUsernameAndIdPTenantIdResponseDto
        {
            Claims = claims
        };
    }
}
