/*
 * Looks up a dossier by case id inside the signed-in user's tenant and maps it to the response
 * DTO. If no dossier matches, it returns null instead of throwing.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Core.Models;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Providers;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierByCaseId;

public class GetDossierByCaseIdQueryHandler : IRequestHandler<GetDossierByCaseIdQuery, GetDossierResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly ICreator<Domain.Entities.Dossier, GetDossierResponseDto> _dossierCreator;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public GetDossierByCaseIdQueryHandler(IDossierRepository dossierRepository, 
        ICreator<Domain.Entities.Dossier, GetDossierResponseDto> dossierCreator, 
        ISignedInUserProvider signedInUserProvider)
    {
        _dossierRepository = dossierRepository;
        _dossierCreator = dossierCreator;
        _signedInUserProvider = signedInUserProvider;
    }

    public async Task<GetDossierResponseDto> Handle(GetDossierByCaseIdQuery request, CancellationToken cancellationToken)
    {
        var signedInUser = await _signedInUserProvider.GetAsync();
        // The tenant's external id scopes the lookup, so a case id that belongs to another tenant
        // finds nothing.
        var response = await _dossierRepository.GetDossierByCaseId(signedInUser.Tenant.ExternalId, request.CaseId);
        if (response == null)
            return null;

        // The creator does the mapping, so the response shape is defined there and not in this
        // handler.
        return await _dossierCreator.CreateAsync(response);
    }
}
