/*
 * Runs one polling cycle that fetches up to 20 pending notifications and hands each to the handler
 * the factory resolves for it. Each message's outcome is reduced to null or a short failure kind,
 * counted per kind, and summed into a single warning when anything failed. A flag on the instance
 * makes a call that arrives while a cycle is still running return at once.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Abstractions;
using Brateria.Core.Abstractions;

namespace Brateria.Dossiers.BackgroundJobs;

public class MessagePollingBackgroundJob
{
    private readonly ILogger<MessagePollingBackgroundJob> _logger;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Set for the length of a cycle and cleared in finally, so an exception cannot leave later
    /// cycles blocked.
    /// </summary>
    private bool _isDoingWork;
    private readonly int _pageSize = 20;

    public MessagePollingBackgroundJob(ILogger<MessagePollingBackgroundJob> logger, IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public async Task DoWork()
    {
        if (_isDoingWork)
            return;
        
        try
        {
            _isDoingWork = true;
            _logger.LogInformation("PollingService is polling pendingNotifications.");
            using var scope = _serviceProvider.CreateScope();
            var messageService = scope.ServiceProvider.GetRequiredService<IPendingNotificationService>();
            var pendingMessages = await messageService.GetPendingNotification(_pageSize);
            var handlerFactory = scope.ServiceProvider
                .GetRequiredService<IMessageHandlerFactory<Domain.Entities.PendingNotification>>();

            // Keys are failure kinds from PublishMessage; for example two missing handlers and one
            // TimeoutException give "handler not found x2; processing error: TimeoutException x1".
            var failures = new Dictionary<string, int>();
            var processed = 0;

            foreach (var message in pendingMessages)
            {
                var error = await PublishMessage(message, handlerFactory);

                if (error == null)
                {
                    processed++;
                    continue;
                }

                failures[error] = failures.GetValueOrDefault(error) + 1;
            }

            // Cycles where every message succeeded log nothing beyond the start message.
            if (failures.Count > 0)
            {
                var breakdown = string.Join("; ", failures.Select(f => $"{f.Key} x{f.Value}"));
                _logger.LogWarning(
                    "Polling cycle: {Processed} ok, {Failed} failed. {Breakdown}",
                    processed, failures.Values.Sum(), breakdown);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Something went wrong when publishing messages.");
        }
        finally
        {
            _isDoingWork = false;
        }
    }

    // Returns null on success. On failure it returns a short failure kind for
    // the polling-cycle summary.
    private static async Task<string?> PublishMessage(Domain.Entities.PendingNotification message,
        IMessageHandlerFactory<Domain.Entities.PendingNotification> handlerFactory)
    {
        try
        {
            // A null handler becomes a KeyNotFoundException so it is counted the same as a lookup
            // that throws.
            var handler = handlerFactory.Resolve(message)
                ?? throw new KeyNotFoundException(nameof(message));
            await handler.HandlePublish();
            return null;
        }
        catch (KeyNotFoundException)
        {
            // A KeyNotFoundException thrown inside HandlePublish also lands here and is reported
            // as a missing handler.
            return "handler not found";
        }
        catch (Exception ex)
        {
            return "processing error: " + ex.GetType().Name;
        }
    }
}
