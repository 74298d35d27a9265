/*
 * MediatR request that returns a sequence of export workflow DTOs. Its one query parameter is
 * optional.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Query;

public record GetExportWorkflowsQuery : IRequest<IEnumerable<GetExportWorkflowResponseDto>>
{
    /// <summary>
    /// Not validated; it stays null when tenantId is missing from the query string.
    /// </summary>
    [FromQuery(Name = "tenantId")]
    public Guid? TenantId { get; set; }
}
