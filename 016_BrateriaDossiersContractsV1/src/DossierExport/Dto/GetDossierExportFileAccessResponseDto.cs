/*
 * Record holding an export's identity, tenant, dossier and status, plus the optional download
 * path, file name and zip-part details a caller needs to reach the file.
 */
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using System;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

public record GetDossierExportFileAccessResponseDto
{
    public Guid ExportId { get; init; }
    public Guid TenantExternalId { get; init; }
    public int DossierId { get; init; }
    public DossierExportStatus Status { get; init; }
    public string? DownloadPath { get; init; }
    public string? FileName { get; init; }
    public bool IsZipParts { get; init; }
    public int? PartCount { get; init; }
}
