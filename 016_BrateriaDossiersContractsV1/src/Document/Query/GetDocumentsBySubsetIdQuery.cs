/*
 * Query-string request for the documents of one subset within a dossier. A MediatR handler answers
 * it with a sequence of GetDocumentResponseDto.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetDocumentsBySubsetIdQuery : IRequest<IEnumerable<GetDocumentResponseDto>>
{

    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    /// Required on a nullable Guid makes a missing subsetId fail validation.
    /// </summary>
    [Required]
    [FromQuery(Name = "subsetId")]
    public Guid? SubsetId { get; set; }
}
