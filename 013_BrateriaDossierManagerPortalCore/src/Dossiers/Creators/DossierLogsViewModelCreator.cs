/*
 * Builds the logs page view model from a logs response by handing the job state and each log entry
 * to two injected creators and combining their results into one LogsViewModel.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Enums;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

/// <inheritdoc />
[ScopedLifetime]
internal sealed class DossierLogsViewModelCreator : ICreator<GetLogsResponseDto, LogsViewModel>
{
    private readonly ICreator<LogResponseDto, LogViewModel> _logViewModelCreator;
    private readonly ICreator<ComposeLogsJobState, ComposeLogJobStateViewModel> _jobStateViewModelCreator;

    public DossierLogsViewModelCreator(ICreator<LogResponseDto, LogViewModel> logViewModelCreator, ICreator<ComposeLogsJobState, ComposeLogJobStateViewModel> jobStateViewModelCreator)
    {
        _logViewModelCreator = logViewModelCreator;
        _jobStateViewModelCreator = jobStateViewModelCreator;
    }

    /// <inheritdoc />
    public async ValueTask<LogsViewModel> CreateAsync(GetLogsResponseDto source)
    {
        // Logs is required. A null list throws before either creator is called, so the job state
        // is never mapped for an invalid response.
        if (source.Logs == null) throw new RequiredPropertyIsNullException (nameof(source.Logs));

        var jobState = await _jobStateViewModelCreator.CreateAsync(source.JobState);
        // The job state has already been awaited at this point. Each log entry is then passed
        // through the log creator via SelectAsync, and the mapped results become the view model's
        // Logs.
        var logs = await source.Logs.SelectAsync(_logViewModelCreator.CreateAsync);

        return new()
        {
            JobState = jobState,
            Logs = logs
        };
    }
}
