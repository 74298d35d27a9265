using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Notifications;

/// <summary>
/// Published after documents were deleted in the Dossiers domain, with the ids of their files.
/// </summary>
public record DocumentFilesDeletedNotification : INotification
{
    public IEnumerable<Guid> DeletedFileIds { get; init; } = [];
}
