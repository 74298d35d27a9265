/*
 * Sends one SetMetricCommand through MediatR from a fresh DI scope, retrying on any exception with
 * the same policy shape as the export cleanup job. Success is logged. If every attempt fails, the
 * error is logged and the job returns normally instead of throwing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Metrics.Command;
using MediatR;
using Polly;

namespace Brateria.DossierManager.BackgroundJobs;

public class DailyMetricsJob(ILogger<DailyMetricsJob> logger, IServiceProvider serviceProvider)
{
    private readonly ILogger<DailyMetricsJob> _logger = logger;
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    public async Task DoWork()
    {
        _logger.LogInformation("Daily Task Service is running.");

        using var scope = _serviceProvider.CreateScope();
        var sender = scope.ServiceProvider.GetRequiredService<ISender>();
        
        // Create a Polly retry policy with exponential backoff
        var retryPolicy = Polly.Policy.Handle<Exception>().WaitAndRetryAsync(
            3, // Number of retry attempts
            retryAttempt => TimeSpan.FromSeconds(Math.Pow(4, retryAttempt)), // Exponential backoff in seconds, increasing by power 4.
            (exception, timeSpan, retryCount, context) =>
            {
                var msg = $"Retry {retryCount} after {timeSpan.Seconds} seconds due to error.";
                _logger.LogWarning(exception, "{Message}", msg);
            });

        try
        {
            // ExecuteAsync the command with retry policy
            var setMetricCommand = new SetMetricCommand();

            await retryPolicy.ExecuteAsync(async () =>
            {
                await sender.Send(setMetricCommand);
            });
            
            // Only reached when one of the up to four attempts has succeeded.
            _logger.LogInformation("Metrics successfully set.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving data after retries.");
            return;
        }
    }
}
