/*
 * Finds one IdP tenant through the repository's lookup by IdP tenant id and returns it as a
 * response DTO. It differs from the by-id handler only in which repository method it calls. A
 * missing id on the query throws RequiredPropertyIsNullException, and an id with no match returns
 * null instead of throwing.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.IdPTenant.Features.GetIdpTenantByTenantId
{
    internal sealed class GetIdPTenantByTenantIdQueryHandler : IRequestHandler<GetIdPTenantByTenantIdQuery, GetIdPTenantResponseDto>
    {
        private readonly IIdPTenantRepository _repository;
        private readonly ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> _idPTenantCreator;

        public GetIdPTenantByTenantIdQueryHandler(IIdPTenantRepository repository, ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> idPTenantCreator)
        {
            this._repository = repository;
            this._idPTenantCreator = idPTenantCreator;
        }

        public async Task<GetIdPTenantResponseDto?> Handle(GetIdPTenantByTenantIdQuery request, CancellationToken cancellationToken)
        {
            // Checking HasValue first means a null id surfaces as RequiredPropertyIsNullException
            // naming IdPTenantId, not as a bare InvalidOperationException from .Value.
            if (!request.IdPTenantId.HasValue)
                throw new RequiredPropertyIsNullException(nameof(request.IdPTenantId));


            var idpTenant = await this._repository.GetIdPTenantByIdPTenantIdAsync(request.IdPTenantId.Value);

            // Only a found entity goes to the creator; a lookup that finds nothing falls through
            // to the null return.
            if (idpTenant != null)
                return await this._idPTenantCreator.CreateAsync(idpTenant);

            return null;
        }
    }
}
