using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Emails.Query;

/// <summary>
/// With a DocumentId the e-mails under that e-mail are answered (from its root with IncludingPredecessors); otherwise the dossier's e-mails.
/// </summary>
public record GetEmailsQuery : IRequest<IEnumerable<GetEmailResponseDto>>
{
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }

    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

    [FromQuery(Name = "onlyGetEndPoints")]
    public bool OnlyGetEndPoints { get; set; }

    [FromQuery(Name = "onlyWithRelation")]
    public bool OnlyWithRelation { get; set; }

    [FromQuery(Name = "includingPredecessors")]
    public bool IncludingPredecessors { get; set; }
}
