/*
 * Lists the IdP users that belong to a given IdP tenant. The handler requires the tenant id on the
 * query and throws when it is absent. It then asks the user repository for that tenant's IdP
 * users, and the injected creator maps each DbModel.IdPUser into an IdPUserResponseDto. The result
 * is a sequence of these DTOs, one per user the repository returns.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.IdPTenant.Features.GetUsersFromIdpTenant
{
    internal sealed class GetUsersFromIdpTenantQueryHandler : IRequestHandler<GetIdpUsersFromIdpTenantQuery, IEnumerable<IdPUserResponseDto>>
    {
        private readonly IIdPTenantRepository _idpTenantRepository;
        private readonly IUserRepository _userRepository;
        private readonly ICreator<DbModel.IdPUser, IdPUserResponseDto> _idpUserCreator;

        public GetUsersFromIdpTenantQueryHandler(IIdPTenantRepository idpTenantRepository,
                                                 ICreator<DbModel.IdPUser , IdPUserResponseDto> idpUserCreator,
                                                 IUserRepository userRepository)
        {
            _idpTenantRepository = idpTenantRepository;
            _idpUserCreator = idpUserCreator;
            _userRepository = userRepository;
        }

        public async Task<IEnumerable<IdPUserResponseDto>> Handle(GetIdpUsersFromIdpTenantQuery request, CancellationToken cancellationToken)
        {
            // Without this check, reading .Value on an empty nullable id would throw
            // InvalidOperationException, which says less than RequiredPropertyIsNullException.
            if (!request.IdPTenantId.HasValue)
                throw new RequiredPropertyIsNullException(nameof(request.IdPTenantId));

            // The lookup runs against the user repository, keyed by the IdP tenant id that was
            // just validated.
            var users = await this._userRepository.GetIdpUsersByIdpTenantId(request.IdPTenantId.Value);

            // Each user goes through the creator's CreateAsync, and the mapped DTOs are awaited
            // and returned as one sequence.
            return await users.SelectAsync(this._idpUserCreator.CreateAsync);
        }
    }
}
