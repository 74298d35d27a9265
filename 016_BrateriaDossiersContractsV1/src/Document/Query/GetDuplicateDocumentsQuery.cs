/*
 * Query-string request that names one document within a dossier, answered through MediatR with a
 * GetDuplicateDocumentsResponseDto. Both keys are required, so a missing one fails model
 * validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

using MediatR;

using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetDuplicateDocumentsQuery : IRequest<GetDuplicateDocumentsResponseDto>
{
    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

}
