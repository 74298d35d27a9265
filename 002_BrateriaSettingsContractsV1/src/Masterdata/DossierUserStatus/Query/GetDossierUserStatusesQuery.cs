/*
 * MediatR query for the dossier user statuses, answered with a sequence of response DTOs; the
 * virtual tenant id is bound from the query string.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;

public record GetDossierUserStatusesQuery : IRequest<IEnumerable<GetDossierUserStatusResponseDto>>
{
    [FromQuery(Name = "virtualTenantId")]
    public Guid? VirtualTenantId { get; init; }

    public bool FromSystem { get; set; }
}
