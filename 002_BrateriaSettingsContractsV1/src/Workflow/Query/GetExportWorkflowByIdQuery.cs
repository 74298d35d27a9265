/*
 * MediatR request bound from the id and externalTenantId query parameters and answered with one
 * GetExportWorkflowResponseDto.
 */
using System;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Query;

public record GetExportWorkflowByIdQuery : IRequest<GetExportWorkflowResponseDto>
{
    /// <summary>
    /// Nullable, so an absent parameter fails Required instead of binding as Guid.Empty.
    /// </summary>
    [Required]
    [FromQuery(Name = "id")]
    public Guid? Id { get; init; }

    [Required]
    [FromQuery(Name = "externalTenantId")]
    public Guid? ExternalTenantId { get; init; } 
}
