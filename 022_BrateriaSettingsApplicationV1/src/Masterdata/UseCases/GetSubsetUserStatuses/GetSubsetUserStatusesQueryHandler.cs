/*
 * Returns the subset statuses of the caller's tenant. The tenant comes from the signed-in user's
 * claims rather than from the request, and each stored status is copied into a
 * GetMasterdataResponseDto.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;

namespace Brateria.Settings.Application.V1.Masterdata.UseCases.GetSubsetUserStatuses;

/// <summary>
/// Lists the subset statuses of the signed-in user's tenant.
/// </summary>
internal sealed class GetSubsetUserStatusesQueryHandler(
    IMasterdataRepository masterdataRepository,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    : IRequestHandler<GetSubsetUserStatusesQuery, IEnumerable<GetMasterdataResponseDto>>
{
    public async Task<IEnumerable<GetMasterdataResponseDto>> Handle(GetSubsetUserStatusesQuery request, CancellationToken cancellationToken)
    {
        // If the claims carry no VirtualTenantId, RequiredPropertyIsNullException is thrown and
        // the repository is never called.
        var virtualTenantId = authenticatedCustomClaimsProvider.GetUserClaims().VirtualTenantId
                              ?? throw new RequiredPropertyIsNullException("VirtualTenantId");

        var subsetUserStatuses = await masterdataRepository.GetSubsetUserStatusesByExternalTenantIdAsync(virtualTenantId);

        // Only IsSystem, IsActive, Key and Value are copied. ToList runs the mapping once before
        // the list is returned.
        return subsetUserStatuses.Select(status => new GetMasterdataResponseDto
        {
            IsSystem = status.IsSystem,
            IsActive = status.IsActive,
            Key = status.Key,
            Value = status.Value
        }).ToList();
    }
}
