/*
 * Turns a pending notification into its handler. Resolve looks up the notification type in the
 * shared MessageMapping.MessageMap, builds the mapped handler type through the DI container, and
 * hands the notification to the new handler before returning it. The factory is scoped, so
 * handlers get their dependencies from the current scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Core.Abstractions;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Infrastructure.Factories;

[ScopedLifetime]
internal sealed class MessageHandlerFactory : IMessageHandlerFactory<PendingNotification>
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Static and read from MessageMapping on every access, so all instances share one map.
    /// </summary>
    private static Dictionary<NotificationType, Type> _messageMap { get { return MessageMapping.MessageMap; } }

    public MessageHandlerFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IMessageHandler<PendingNotification> Resolve(
        PendingNotification notification
    ) 
    {
        // An unmapped notification type throws NotSupportedException. No handler is created.
        if (!_messageMap.TryGetValue(notification.Type, out var messageType))
        {
            throw new NotSupportedException($"Unknown notification type: {notification.Type}");
        }


        var typedHandler = MapToTypedMessageHandler(messageType);
        // A null handler is passed through to the caller as null, and no notification is fed to
        // it.
        if (typedHandler == null)
            return null;

        // The handler receives its notification here, so callers get a handler that is ready to
        // run.
        typedHandler.Feed(notification);
        return typedHandler;

    }

    private IMessageHandler<PendingNotification> MapToTypedMessageHandler(
        Type messageType
    )
    {
        // Constructor arguments are resolved from the provider. A mapped type that does not
        // implement the handler interface fails at this cast.
        var handlerInstance = (IMessageHandler<PendingNotification>)ActivatorUtilities.CreateInstance(
            _serviceProvider,
            messageType
        );

        if (handlerInstance == null)
        {
            return null;
        }

        return handlerInstance;
    }
}
