/*
 * Sends a single CleanupExportsCommand through MediatR, with a Polly policy that retries on any
 * exception. The sender is taken from a new scope, so its handlers resolve scoped services for
 * this run only.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Files.Contracts.V1.File.Command;
using MediatR;
using Polly;

namespace Brateria.DossierManager.BackgroundJobs;

public class DailyExportCleanupJob(ILogger<DailyExportCleanupJob> logger, IServiceProvider serviceProvider)
{
    private readonly ILogger<DailyExportCleanupJob> _logger = logger;
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    public async Task DoWork()
    {
        _logger.LogInformation("Starting export folders cleanup.");

        var stopwatch = Stopwatch.StartNew();

        using var scope = _serviceProvider.CreateScope();
        var sender = scope.ServiceProvider.GetRequiredService<ISender>();

        // Three retries follow the first try, waiting 4^n seconds: 4, 16, then 64. That gives up
        // to four attempts with about 84 seconds of waiting in total.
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
            var command = new CleanupExportsCommand();
            await retryPolicy.ExecuteAsync(async () => { await sender.Send(command); });
        }
        catch (Exception ex)
        {
            // Reached only after every attempt has failed; the error is logged and swallowed, so
            // the job itself completes normally.
            _logger.LogError(ex, "An error occurred while trying to cleanup the export folders.");
            return;
        }
    }
}
