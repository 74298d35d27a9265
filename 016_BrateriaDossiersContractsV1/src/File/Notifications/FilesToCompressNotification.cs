/*
 * MediatR notification carrying a list of file ids; the list starts empty.
 */
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.File.Notifications;

public class FilesToCompressNotification : INotification
{
    public List<Guid> FileIds { get; init; } = new List<Guid>();
}
