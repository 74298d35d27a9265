/*
 * MediatR query bound from the query string. Its result type is nullable, so a missing e-mail can
 * come back as null.
 */
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Emails.Query;

public record GetEmailByDocumentIdQuery : IRequest<GetEmailResponseDto?>
{
    [FromQuery(Name = "documentId")]
    public Guid DocumentId { get; set; }

    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
