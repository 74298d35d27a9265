/*
 * MediatR query for the groups of one dossier, bound from the dossierId and tenantId query
 * parameters and answered with GetGroupResponseDto items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Group.Query;

public class GetAllGroupsForDossierQuery : IRequest<IEnumerable<GetGroupResponseDto>>
{
    /// <summary>
    /// Nullable, so an omitted parameter fails Required.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [FromQuery(Name = "tenantId")]
    public Guid? VirtualTenantId { get; set; }
}
