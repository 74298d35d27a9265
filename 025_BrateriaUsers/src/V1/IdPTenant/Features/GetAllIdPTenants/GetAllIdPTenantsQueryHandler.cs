/*
 * Returns every IdP tenant as a response DTO. The repository loads all tenants with no filter
 * taken from the query, and the injected creator converts each database entity into a
 * GetIdPTenantResponseDto.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.IdPTenant.Features.GetAllIdPTenants
{
    internal sealed class GetAllIdPTenantsQueryHandler : IRequestHandler<GetAllIdPTenantsQuery, IEnumerable<GetIdPTenantResponseDto>>
    {
        private readonly IIdPTenantRepository _repository;
        private readonly ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> _idPTenantCreator;

        public GetAllIdPTenantsQueryHandler(IIdPTenantRepository repository, ICreator<DbModel.IdPTenant, GetIdPTenantResponseDto> idPTenantCreator)
        {
            this._repository = repository;
            this._idPTenantCreator = idPTenantCreator;
        }

        public async Task<IEnumerable<GetIdPTenantResponseDto>> Handle(GetAllIdPTenantsQuery request, CancellationToken cancellationToken)
        {
            // The query object itself is not read; the result depends only on what the repository
            // holds.
            var idPTenants = await this._repository.GetAllIdPTenantsAsync();

            // Each entity is mapped through the creator's CreateAsync, and the mapped results are
            // awaited together.
            return await idPTenants.SelectAsync(this._idPTenantCreator.CreateAsync);
        }
    }
}
