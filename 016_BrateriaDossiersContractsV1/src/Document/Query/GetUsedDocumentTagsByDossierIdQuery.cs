/*
 * MediatR query, bound from the dossierId query-string value, whose answer is a
 * GetTagsResponseDto.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetUsedDocumentTagsByDossierIdQuery : IRequest<GetTagsResponseDto>
{
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
}
