/*
 * MediatR handler that loads one dossier within the caller's virtual tenant and turns it into a
 * process-settings DTO through an injected creator. The dossier id must be on the request, but the
 * tenant comes from the authenticated user's claims. A missing tenant claim or an unknown dossier
 * yields null rather than an exception.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using DomainModel = Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierProcessSettingsById;

internal sealed class GetDossierProcessSettingsByIdQueryHandler : IRequestHandler<GetDossierProcessSettingsByIdQuery, GetDossierProcessSettingsResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<DomainModel.Dossier, GetDossierProcessSettingsResponseDto> _dossierProcessSettingsCreator;

    public GetDossierProcessSettingsByIdQueryHandler(
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ICreator<DomainModel.Dossier, GetDossierProcessSettingsResponseDto> dossierProcessSettingsCreator)
    {
        _dossierRepository= dossierRepository;
        _authenticatedCustomClaimsProvider= authenticatedCustomClaimsProvider;
        _dossierProcessSettingsCreator = dossierProcessSettingsCreator;
    }

    public async Task<GetDossierProcessSettingsResponseDto?> Handle(GetDossierProcessSettingsByIdQuery request, CancellationToken cancellationToken)
    {
        // A missing dossier id is the only case that throws; the other failure paths below return
        // null.
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }

        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Without a tenant claim no repository call is made, so such a user gets null for any
        // dossier id.
        if (userClaims.VirtualTenantId.HasValue)
        {
            var dossier = await _dossierRepository.GetDossierByIdAsync(userClaims.VirtualTenantId.Value, request.DossierId.Value);

            if (dossier != null)
            {
                // Building the response is left entirely to the creator, which receives the domain
                // entity as loaded.
                var dossierProcessSettings = await _dossierProcessSettingsCreator.CreateAsync(dossier);

                return dossierProcessSettings;
            }
        }

        return null;
    }
}
