/*
 * MediatR query bound from the documentId and fileType query-string parameters, answered with a
 * single file description.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.Dossiers.Contracts.V1.File.Query;

public record GetFileByDocumentIdAndFileTypeQuery() : IRequest<GetFileResponseDto>
{
    [FromQuery(Name = "documentId")]
    [Required]
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// Nullable, so an omitted parameter stays null for Required to reject.
    /// </summary>
    [FromQuery(Name = "fileType")]
    [Required]
    public FileType? FileType { get; set; }
}
