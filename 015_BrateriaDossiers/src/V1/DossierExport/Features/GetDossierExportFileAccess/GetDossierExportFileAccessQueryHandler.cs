/*
 * Handles a query for an export's file access details, such as download path, file name, zip part
 * info and status. It looks up the export for a tenant and maps it to a response with the status
 * converted to the contract enum. It returns null when no tenant can be determined or no export is
 * found.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.DossierExport.Features.GetDossierExportFileAccess;

internal sealed class GetDossierExportFileAccessQueryHandler : IRequestHandler<GetDossierExportFileAccessQuery, GetDossierExportFileAccessResponseDto>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IDossierExportRepository _dossierExportRepository;
    private readonly ICreator<DossierExportStatus, Contracts.V1.DossierExport.Enums.DossierExportStatus> _statusCreator;

    public GetDossierExportFileAccessQueryHandler(IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, IDossierExportRepository dossierExportRepository,
        ICreator<DossierExportStatus, Contracts.V1.DossierExport.Enums.DossierExportStatus> statusCreator)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierExportRepository = dossierExportRepository;
        _statusCreator = statusCreator;
    }

    public async Task<GetDossierExportFileAccessResponseDto> Handle(GetDossierExportFileAccessQuery request, CancellationToken cancellationToken)
    {
        // A virtual tenant id on the query takes precedence; only without one is the tenant taken
        // from the authenticated user's claims.
        var dossierExport = request.VirtualTenantId != null
            ? await _dossierExportRepository.GetByIdForTenantAsync(request.VirtualTenantId.Value, request.ExportId)
            : await GetForCurrentTenant(request.ExportId);

        // A missing export yields a null response instead of an exception.
        if (dossierExport == null) return null;

        var getExportResponseDto = new GetDossierExportFileAccessResponseDto
        {
            ExportId = dossierExport.Id,
            TenantExternalId = dossierExport.Tenant.ExternalId,
            DossierId = dossierExport.DossierId,
            Status = await _statusCreator.CreateAsync(dossierExport.Status),
            DownloadPath = dossierExport.DownloadPath,
            FileName = dossierExport.FileName,
            IsZipParts = dossierExport.IsZipParts,
            PartCount = dossierExport.PartCount
        };

        return getExportResponseDto;
    }

    /// <summary>
    /// Scopes the lookup to the caller's own virtual tenant. When the claims carry no virtual
    /// tenant id, it returns null without querying the repository, so no export is returned at all.
    /// </summary>
    private async Task<Domain.Entities.DossierExport> GetForCurrentTenant(Guid exportId)
    {
        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();

        return claims.VirtualTenantId.HasValue
            ? await _dossierExportRepository.GetByIdForTenantAsync(claims.VirtualTenantId.Value, exportId)
            : null;
    }
}
