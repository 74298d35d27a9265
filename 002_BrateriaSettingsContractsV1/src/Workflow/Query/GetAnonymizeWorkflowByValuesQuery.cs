/*
 * MediatR request that finds one anonymize workflow from the query string using the workflow,
 * account and project numbers plus the external tenant. All four values are required.
 */
using System;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Query;

public record GetAnonymizeWorkflowByValuesQuery : IRequest<GetAnonymizeWorkflowResponseDto>
{
    /// <summary>
    /// Nullable, so a missing parameter fails validation instead of binding as 0.
    /// </summary>
    [Required]
    [FromQuery(Name = "workflowId")]
    public int? WorkflowId { get; init; }

    [Required]
    [FromQuery(Name = "accountId")]
    public int? AccountId { get; init; }

    [Required]
    [FromQuery(Name = "projectId")]
    public int? ProjectId { get; init; }

    [Required]
    [FromQuery(Name = "externalTenantId")]
    public Guid? ExternalTenantId { get; init; } 
}
