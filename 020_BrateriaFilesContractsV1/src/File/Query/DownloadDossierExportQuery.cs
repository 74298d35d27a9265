using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.Contracts.V1.File.Query;

/// <summary>
/// Query om een export-download genereren
/// </summary>
public record DownloadDossierExportQuery : IRequest<GetExportDownloadResponseDto>
{
    /// <summary>
    /// Identificatie van de export
    /// </summary>
    [Required]
    [FromRoute(Name = "exportId")]
    public Guid ExportId { get; init; }
    
    /// <summary>
    /// Virtual tenant id
    /// </summary>  
    [FromQuery(Name = "virtualTenantId")]
    public Guid? VirtualTenantId { get; init; }
}
