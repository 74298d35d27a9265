/*
 * MediatR query answered with GetAnonymizeWorkflowResponseDto, bound from the dossierId and
 * tenantId query parameters. Nullable types let Required reject a missing parameter.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Contracts.V1.Settings.Query;

public class GetAnonymizeWorkflowByDossierIdQuery : IRequest<GetAnonymizeWorkflowResponseDto>
{
    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
    
    [Required]
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
