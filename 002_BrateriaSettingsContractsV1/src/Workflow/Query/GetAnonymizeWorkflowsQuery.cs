/*
 * MediatR request that returns a sequence of anonymize workflow DTOs. Its one query parameter is
 * optional.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Query;

public record GetAnonymizeWorkflowsQuery : IRequest<IEnumerable<GetAnonymizeWorkflowResponseDto>>
{
    /// <summary>
    /// Not Required, so it stays null when tenantId is absent.
    /// </summary>
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
