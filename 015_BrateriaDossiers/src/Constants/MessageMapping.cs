/*
 * Maps each notification type to the handler class for it; any type not listed has no entry, and
 * indexing with it throws.
 */
using Brateria.Dossiers.V1.Dossier.MessageHandlers;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Constants;

internal static class MessageMapping
{
    internal static readonly Dictionary<NotificationType, Type> MessageMap = new Dictionary<NotificationType, Type>()
    {
        {NotificationType.AddedToDossier, typeof(AddedToDossierMessageHandler)},
        {NotificationType.DeadlineExpired, typeof(DossierDeadlineExpiringMessageHandler)},
        {NotificationType.StateExpired, typeof(DossierStateExpiringMessageHandler)},
    };
}
