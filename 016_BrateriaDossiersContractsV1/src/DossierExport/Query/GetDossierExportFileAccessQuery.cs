using MediatR;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Query;

/// <summary>
/// Asks for the download details of one export; with VirtualTenantId set the export is looked up
/// in that tenant instead of the caller's.
/// </summary>
public record GetDossierExportFileAccessQuery : IRequest<GetDossierExportFileAccessResponseDto>
{
    public Guid ExportId { get; init; }

    public Guid? VirtualTenantId { get; init; }
}
