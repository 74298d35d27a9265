/*
 * MediatR query bound from the documentId query-string parameter, answered with a sequence of file
 * descriptions.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.Contracts.V1.File.Query;

public record GetAllFilesByDocumentIdQuery : IRequest<IEnumerable<GetFileResponseDto>>
{
    [FromQuery(Name = "documentId")]
    [Required]
    public Guid? DocumentId { get; set; }
}
