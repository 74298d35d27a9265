/*
 * MediatR request for the root documents of one dossier, scoped to a virtual tenant, answered as a
 * sequence of document DTOs.
 */
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public class GetAllRootDocumentsQuery : IRequest<IEnumerable<GetDocumentResponseDto>>
{
    public int DossierId { get; set; }

    public Guid VirtualTenantId { get; set; }
}
