/*
 * A MediatR request with no result that names its dossier only by an integer ID.
 */
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public class RemoveAllAssignedUsersCommand : IRequest
{
    public int DossierId { get; set; }
}
