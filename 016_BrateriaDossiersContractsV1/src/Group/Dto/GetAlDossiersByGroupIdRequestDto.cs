/*
 * Filter for listing a tenant's dossiers in one group; no JSON names are set, so the serializer's
 * naming policy decides the keys.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public class GetAlDossiersByGroupIdRequestDto
{
    [Required]
    public Guid GroupId { get; set; }
    [Required]
    public Guid ExternalTenantId { get; set; }
    public string SearchTerm { get; set; }
    public List<Guid> StatusIds { get; set; }
}
