/*
 * MediatR notification carrying a deleted dossier's ID to every registered handler.
 */
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Notifications;

public record DossierDeletedNotification : INotification
{
    public int DossierId { get; init; }
}
