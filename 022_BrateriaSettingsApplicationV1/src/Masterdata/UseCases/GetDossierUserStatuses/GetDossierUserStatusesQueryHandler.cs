/*
 * Returns the dossier user statuses of one virtual tenant. It picks the tenant id, loads that
 * tenant's statuses from the masterdata repository and turns each entity into a response DTO
 * through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Masterdata.UseCases.GetDossierUserStatuses;

internal sealed class GetDossierUserStatusesQueryHandler(
    IMasterdataRepository masterdataRepository,
    ICreator<DossierUserStatus, GetDossierUserStatusResponseDto> dossierUserStatusCreator,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider
) : IRequestHandler<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>
{
    public async Task<IEnumerable<GetDossierUserStatusResponseDto>> Handle(GetDossierUserStatusesQuery request, CancellationToken cancellationToken)
    {
        // System calls that name a tenant skip the claims lookup and use the requested id as
        // given.
        if (request.FromSystem && request.VirtualTenantId.HasValue)
        {
            return await (await masterdataRepository.GetDossierUserStatusesByExternalTenantIdAsync(request.VirtualTenantId.Value)).SelectAsync(dossierUserStatusCreator.CreateAsync);
        }

        var userClaims = authenticatedCustomClaimsProvider.GetUserClaims();

        // A requested tenant id is honoured only for global or IdP tenant admins. Anyone else, or
        // a request without an id, falls back to the tenant in the caller's own claims.
        var virtualTenantId = request.VirtualTenantId.HasValue && (userClaims.IsGlobalAdmin || userClaims.IsIdpTenantAdmin)
            ? request.VirtualTenantId
            : userClaims.VirtualTenantId;

        // Neither source gave a tenant, so the request fails instead of querying without one.
        if (!virtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.VirtualTenantId));
        }

        return await (await masterdataRepository.GetDossierUserStatusesByExternalTenantIdAsync(virtualTenantId.Value)).SelectAsync(dossierUserStatusCreator.CreateAsync);
    }
}
