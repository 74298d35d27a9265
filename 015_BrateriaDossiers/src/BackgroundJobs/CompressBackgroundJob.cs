/*
 * A background job whose DoWork logs a start message and a skip message, then returns a completed
 * task without doing other work or using the injected service provider.
 */
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Abstractions;

namespace Brateria.Dossiers.BackgroundJobs;

public class CompressBackgroundJob
{
    private readonly ILogger<CompressBackgroundJob> _logger;
    private readonly IServiceProvider _serviceProvider;

    public CompressBackgroundJob(ILogger<CompressBackgroundJob> logger, IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public Task DoWork()
    {
        _logger.LogInformation("Starting compression job.");
        _logger.LogInformation("Skipping");

        return Task.CompletedTask;
    }
}
