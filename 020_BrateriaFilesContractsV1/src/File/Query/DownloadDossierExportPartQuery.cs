/*
 * Binds export and part ids from the route and an optional Guid from the query into a MediatR
 * request answered with a download-part response.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.Contracts.V1.File.Query;

public record DownloadDossierExportPartQuery : IRequest<GetExportDownloadPartResponseDto>
{
    [Required]
    [FromRoute(Name = "exportId")]
    public Guid ExportId { get; init; }

    [Required]
    [FromRoute(Name = "partId")]
    public string PartId { get; init; }

    [FromQuery(Name = "virtualTenantId")]
    public Guid? VirtualTenantId { get; init; }
}
