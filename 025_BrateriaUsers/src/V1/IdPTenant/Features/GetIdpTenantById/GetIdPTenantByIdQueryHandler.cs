/*
 * Looks up a single IdP tenant by the id carried in the query and returns it as a response DTO. A
 * query without an id is rejected with an exception. An id that matches nothing yields null rather
 * than an error, so callers must expect a null result even though the handler interface names a
 * non-nullable DTO.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.IdPTenant.Features.GetIdpTenantById
{
    internal sealed class GetIdPTenantByIdQueryHandler : IRequestHandler<GetIdPTenantByIdQuery, GetIdPTenantResponseDto>
    {
        private readonly IIdPTenantRepository _repository;
        private readonly ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> _idPTenantCreator;

        public GetIdPTenantByIdQueryHandler(IIdPTenantRepository repository, ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> idPTenantCreator)
        {
            this._repository = repository;
            this._idPTenantCreator = idPTenantCreator;
        }

        public async Task<GetIdPTenantResponseDto?> Handle(GetIdPTenantByIdQuery request, CancellationToken cancellationToken)
        {
            // The id is nullable on the query, so it is checked before .Value is read, which would
            // otherwise throw InvalidOperationException.
            if (!request.IdPTenantId.HasValue)
                throw new RequiredPropertyIsNullException(nameof(request.IdPTenantId));


            var idpTenant = await this._repository.GetIdPTenantByIdAsync(request.IdPTenantId.Value);

            // The creator is only called for a found entity, so it never receives null.
            if (idpTenant != null)
                return await this._idPTenantCreator.CreateAsync(idpTenant);

            return null;
        }
    }
}
