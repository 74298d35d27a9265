/*
 * Serves two dossier queries: one returns a DTO for each subset of a dossier, and the other
 * returns the tags used by its subsets. Both handlers follow the same order. They require a
 * dossier id, then require a virtual tenant id in the signed-in user's claims, then look up the
 * dossier by tenant and id. Only after that do they read from the subset repository.
 */
namespace Brateria.Dossiers.V1.Subset.QueryHandlers;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Dto;
using Contracts.V1.Subset.Query;
using Common.Crosscutting.Extensions;
using Common.Crosscutting.Interfaces;
using Core.Providers;
using Domain.Abstractions;
using Domain.Entities;
using MediatR;

internal sealed class GetSubsetsByDossierIdQueryHandler : IRequestHandler<GetSubsetsByDossierIdQuery, IEnumerable<GetSubsetResponseDto>>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<Subset, GetSubsetResponseDto> _subsetCreator;

    public GetSubsetsByDossierIdQueryHandler(ISubsetRepository subsetRepository, ICreator<Subset, GetSubsetResponseDto> subsetCreator, IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _subsetRepository = subsetRepository;
        _subsetCreator = subsetCreator;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
    }

    public async Task<IEnumerable<GetSubsetResponseDto>> Handle(GetSubsetsByDossierIdQuery request, CancellationToken cancellationToken)
    {
        // A missing dossier id throws before the claims are read.
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Null claims and claims without a virtual tenant id both end in
        // UnauthorizedAccessException.
        if (userClaims?.VirtualTenantId != null)
        {
            // The returned dossier is discarded; the call matters only for what it does or throws
            // before any subset is read.
            await _dossierRepository.GetDossierByIdAsync(userClaims.VirtualTenantId.Value, request.DossierId.Value);
        }
        else
        {
            throw new UnauthorizedAccessException("UserCustomClaims");
        }

        // The first await gets the subsets, and SelectAsync then awaits the creator for each
        // subset to build the response DTOs.
        return await (await _subsetRepository.GetSubsetsByDossierIdAsync(request.DossierId.Value))
            .SelectAsync(async (subset) => 
            {
                return await _subsetCreator.CreateAsync(subset);
            });

    }
}

internal sealed class GetUsedSubsetTagsByDossierIdQueryHandler : IRequestHandler<GetUsedSubsetTagsByDossierIdQuery, GetTagsResponseDto>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetUsedSubsetTagsByDossierIdQueryHandler(ISubsetRepository subsetRepository, IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _subsetRepository = subsetRepository;
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<GetTagsResponseDto> Handle(GetUsedSubsetTagsByDossierIdQuery request, CancellationToken cancellationToken)
    {
        // Runs the same required-id, claims and dossier checks as the subset query above, in the
        // same order.
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        if (userClaims?.VirtualTenantId != null)
        {
            await _dossierRepository.GetDossierByIdAsync(userClaims.VirtualTenantId.Value, request.DossierId.Value);
        }
        else
        {
            throw new UnauthorizedAccessException("UserCustomClaims");
        }
        
        // The repository's tag array goes into the response as it is, with no further filtering
        // here.
        string[] tagsResult = await _subsetRepository.GetUsedSubsetTagsByDossierIdAsync(request.DossierId.Value);

        return new GetTagsResponseDto
        {
            Tags = tagsResult
        };
    }
}
