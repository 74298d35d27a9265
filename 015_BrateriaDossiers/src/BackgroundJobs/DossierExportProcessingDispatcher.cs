/*
 * Starts dossier export processing in the background and turns any processing exception into a
 * failure notification. Dispatch returns at once, and ProcessAsync sends the export command
 * through MediatR in its own service scope.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

namespace Brateria.Dossiers.BackgroundJobs;

internal sealed class DossierExportProcessingDispatcher : IDossierExportProcessingDispatcher
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<DossierExportProcessingDispatcher> _logger;

    public DossierExportProcessingDispatcher(IServiceScopeFactory scopeFactory, ILogger<DossierExportProcessingDispatcher> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// The task is discarded, so the caller never awaits it or sees its outcome; results reach
    /// others only through the command and the failure notification.
    /// </summary>
    public void Dispatch(Guid exportId)
    {
        _ = Task.Run(() => ProcessAsync(exportId));
    }

    private async Task ProcessAsync(Guid exportId)
    {
        // A fresh scope is needed because this work outlives the caller, and the scoped services
        // it resolves must stay alive until the command finishes.
        using var scope = _scopeFactory.CreateScope();
        var sender = scope.ServiceProvider.GetRequiredService<ISender>();
        var publisher = scope.ServiceProvider.GetRequiredService<IPublisher>();

        try
        {
            await sender.Send(new ProcessDossierExportCommand { ExportId = exportId });
        }
        catch (Exception ex)
        {
            try
            {
                // Only a ValidationException message reaches the notification; any other error is
                // replaced by a fixed generic Dutch message.
                await publisher.Publish(new DossierExportFailedNotification
                {
                    ExportId = exportId,
                    ErrorMessage = ex is ValidationException ? ex.Message : "Er is een fout opgetreden tijdens het exporteren.",
                    FailedAt = DateTime.UtcNow,
                });
            }
            catch (Exception notifyEx)
            {
                // A failing notification is only logged, so the original error is still logged
                // below.
                _logger.LogError(notifyEx, "Failed to mark dossier export {ExportId} as failed after a processing error", exportId);
            }

            _logger.LogError(ex, "Failed to process dossier export {ExportId}", exportId);
        }
    }
}
