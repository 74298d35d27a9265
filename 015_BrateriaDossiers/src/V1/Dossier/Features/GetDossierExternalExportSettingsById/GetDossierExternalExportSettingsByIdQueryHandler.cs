/*
 * Returns the export account, workflow and project ids stored on a dossier. The dossier id is
 * required, and the caller must have a virtual tenant claim, otherwise UnauthorizedAccessException
 * is thrown. The dossier is loaded within that tenant. A missing dossier throws, and so does a
 * dossier that lacks any of the three export ids. No partial result is ever returned.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Core.Models;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierExternalExportSettingsById;

internal sealed class GetDossierExternalExportSettingsByIdQueryHandler : IRequestHandler<GetDossierExternalExportSettingsByIdQuery, GetDossierProcessSettingsResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<Domain.Entities.Dossier, GetDossierProcessSettingsResponseDto> _dossierProcessSettingsCreator;

    public GetDossierExternalExportSettingsByIdQueryHandler(
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ICreator<Domain.Entities.Dossier, GetDossierProcessSettingsResponseDto> dossierProcessSettingsCreator)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierProcessSettingsCreator = dossierProcessSettingsCreator;
    }

    public async Task<GetDossierProcessSettingsResponseDto> Handle(GetDossierExternalExportSettingsByIdQuery request, CancellationToken cancellationToken)
    {
        // The dossier id is validated before the claims are read, so a missing id wins over a
        // missing tenant.
        if (!request.DossierId.HasValue)
            throw new RequiredPropertyIsNullException("DossierId");

        var customUserClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // A missing tenant claim is treated as an authorization failure, not as a missing
        // property.
        if (!customUserClaims.VirtualTenantId.HasValue)
            throw new UnauthorizedAccessException();

        var response = await _dossierRepository.GetDossierByIdAsync(customUserClaims.VirtualTenantId.Value, request.DossierId.Value);
        if (response == null)
            throw new RequiredPropertyIsNullException("response");

        // All three ids must be set. For example, if the account and workflow ids are present but
        // the project id is null, the handler throws instead of returning two of the three values.
        if (!response.ExportAccountId.HasValue || !response.ExportWorkflowId.HasValue || !response.ExportProjectId.HasValue)
            throw new RequiredPropertyIsNullException("Export settings not set on dossier");

        // The three .Value reads are safe here because the check above has already passed for each
        // of them.
        return new GetDossierProcessSettingsResponseDto
        {
            AccountId = response.ExportAccountId.Value,
            WorkflowId = response.ExportWorkflowId.Value,
            ProjectId = response.ExportProjectId.Value
        };
    }
}
