/*
 * Loads a dossier export together with every setting a processing step needs to build the export
 * file, plus its current outcome fields. The tenant comes from the query itself or, when the query
 * carries none, from GetForCurrentTenant. Separate injected creators convert the domain status,
 * the stored document-selection string, the numeric annotation position and the stored column-map
 * string into contract types. They are awaited one after another while the response is built. A
 * missing export gives a null response.
 */
using MediatR;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using DomainAbstractions = Brateria.Dossiers.Domain.Abstractions;
using Brateria.Common.Crosscutting.Interfaces;
using DomainDossierExport = Brateria.Dossiers.Domain.Entities.DossierExport;
using DomainDossierExportStatus = Brateria.Dossiers.Domain.Enums.DossierExportStatus;

namespace Brateria.Dossiers.V1.DossierExport.Features.GetDossierExportProcessing;

internal sealed class GetDossierExportProcessingQueryHandler : IRequestHandler<GetDossierExportProcessingQuery, GetDossierExportProcessingResponseDto>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly DomainAbstractions.IDossierExportRepository _dossierExportRepository;
    private readonly ICreator<DomainDossierExportStatus, DossierExportStatus> _statusCreator;
    /// <summary>
    /// These turn stored values into contract shapes: the selection string becomes a collection of
    /// document ids, the integer becomes an annotation position, and the column-map string becomes
    /// a dictionary of column definitions keyed by name.
    /// </summary>
    private readonly ICreator<string, IReadOnlyCollection<Guid>> _selectedDocumentsCreator;
    private readonly ICreator<int, DossierExportAnnotationPosition> _annotationPositionCreator;
    private readonly ICreator<string, Dictionary<string, DossierExportColumnDefinitionDto>> _columnMapCreator;

    public GetDossierExportProcessingQueryHandler(
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        DomainAbstractions.IDossierExportRepository dossierExportRepository,
        ICreator<DomainDossierExportStatus, DossierExportStatus> statusCreator,
        ICreator<string, IReadOnlyCollection<Guid>> selectedDocumentsCreator,
        ICreator<int, DossierExportAnnotationPosition> annotationPositionCreator,
        ICreator<string, Dictionary<string, DossierExportColumnDefinitionDto>> columnMapCreator)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierExportRepository = dossierExportRepository;
        _statusCreator = statusCreator;
        _selectedDocumentsCreator = selectedDocumentsCreator;
        _annotationPositionCreator = annotationPositionCreator;
        _columnMapCreator = columnMapCreator;
    }

    public async Task<GetDossierExportProcessingResponseDto?> Handle(GetDossierExportProcessingQuery request, CancellationToken cancellationToken)
    {
        DomainDossierExport? export;
        // A tenant id on the query takes precedence, and in that case the caller's claims are
        // never read.
        if (request.VirtualTenantId.HasValue)
            export = await _dossierExportRepository.GetByIdForTenantAsync(request.VirtualTenantId.Value, request.ExportId);
        else
            export = await GetForCurrentTenant(request.ExportId);
        if (export == null)
            return null;

        return new GetDossierExportProcessingResponseDto
        {
            ExportId = export.Id,
            TenantExternalId = export.Tenant.ExternalId,
            DossierId = export.DossierId,
            Status = await _statusCreator.CreateAsync(export.Status),
            IncludeInventoryList = export.IncludeInventoryList,
            IncludeOriginalFiles = export.IncludeOriginalFiles,
            IncludeIntermediateFiles = export.IncludeIntermediateFiles,
            IncludeAnonymizedFiles = export.IncludeAnonymizedFiles,
            IncludeAnnotation = export.IncludeAnnotation,
            IncludePageNumbers = export.IncludePageNumbers,
            IncludeFilename = export.IncludeFilename,
            SelectedDocuments = await _selectedDocumentsCreator.CreateAsync(export.SelectedDocumentsJson),
            OrderByFieldName = export.OrderByFieldName,
            SortAscending = export.SortAscending,
            AnnotationPosition = await _annotationPositionCreator.CreateAsync(export.AnnotationPosition),
            ColumnMap = await _columnMapCreator.CreateAsync(export.ColumnMapJson),
            FromWorkflow = export.FromWorkflow,
            BlockZipParts = export.BlockZipParts,
            DownloadPath = export.DownloadPath,
            FileName = export.FileName,
            FileSize = export.FileSize,
            IsZipParts = export.IsZipParts,
            PartCount = export.PartCount,
            ErrorMessage = export.ErrorMessage
        };
    }

    /// <summary>
    /// Used only when the query names no tenant. When the claims carry a virtual tenant, the lookup
    /// is scoped to it. When they carry none, the export is fetched by id alone.
    /// </summary>
    private async Task<DomainDossierExport?> GetForCurrentTenant(Guid exportId)
    {
        try
        {
            var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
            return userClaims.VirtualTenantId == null
                ? await _dossierExportRepository.GetByIdAsync(exportId)
                : await _dossierExportRepository.GetByIdForTenantAsync(userClaims.VirtualTenantId.Value, exportId);
        }
        catch (UnauthorizedAccessException)
        {
            return await _dossierExportRepository.GetByIdAsync(exportId);
        }
    }
}
