/*
 * MediatR query for one subset; SubsetId is bound from the subsetId query-string parameter and is
 * null when that parameter is absent.
 */
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Subset.Query;

public record GetSubsetByIdQuery : IRequest<GetSubsetResponseDto>
{
    [FromQuery(Name = "subsetId")]
    public Guid? SubsetId { get; set; }
}
