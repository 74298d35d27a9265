/*
 * MediatR query for the subset tags in use in one dossier; DossierId is bound from the dossierId
 * query-string parameter.
 */
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Subset.Query;

public record GetUsedSubsetTagsByDossierIdQuery : IRequest<GetTagsResponseDto>
{
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
}
