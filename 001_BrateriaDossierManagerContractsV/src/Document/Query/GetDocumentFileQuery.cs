/*
 * Binds documentId and fileType from the query string into a MediatR request whose handler returns
 * a GetDocumentFileResponseDto.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Enums;
using System.ComponentModel.DataAnnotations;

namespace Brateria.DossierManager.Contracts.V1.Document.Query;

public class GetDocumentFileQuery: IRequest<GetDocumentFileResponseDto>
{
    /// <summary>
    /// Nullable plus Required makes an omitted parameter a validation error rather than a silent
    /// default value.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

    [Required]
    [FromQuery(Name = "fileType")]
    public FileType? FileType { get; set; }
}
