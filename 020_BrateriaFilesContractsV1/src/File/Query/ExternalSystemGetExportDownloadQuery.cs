using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.Contracts.V1.File.Query;

/// <summary>
/// Query om een export-download genereren
/// </summary>
public record ExternalSystemGetExportDownloadQuery
{
    /// <summary>
    /// Identificatie van het dossier
    /// </summary>
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
    
    /// <summary>
    /// Bestansdaam
    /// </summary>
    [FromQuery(Name = "fileName")]
    public string FileName { get; set; } = null!;
    
    /// <summary>
    /// Part identifier
    /// </summary>
    [FromQuery(Name = "partId")]
    public string? PartId { get; set; }
    
    /// <summary>
    /// Virtual tenant id
    /// </summary>  
    [FromQuery(Name = "virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
