/*
 * Returns a dossier's functional log together with the state of a Hangfire background job that
 * composes those logs. Each request first searches Hangfire's monitoring lists for a compose job
 * tagged with the dossier id, and deletes failed and faulty scheduled compose jobs along the way.
 * If no tagged job is queued, processing or succeeded, a new one is enqueued. The dossier id
 * stored as a job parameter is the only link between a job and its dossier. Logs already stored
 * are read and mapped whatever the job state is.
 */
using Hangfire;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Enums;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;


namespace Brateria.Dossiers.V1.FunctionalLogging.Features.GetFunctionalLogging;

public class GetFunctionalLoggingQueryHandler(
    IFunctionalLoggingService loggingService,
    IDossierLoggingRepository dossierLoggingRepository,
    ICreator<Log, LogResponseDto> logDtoCreator) : IRequestHandler<GetFunctionalLoggingQuery, GetLogsResponseDto>
{
    private readonly IFunctionalLoggingService _loggingService = loggingService;
    private readonly IDossierLoggingRepository _dossierLoggingRepository = dossierLoggingRepository;
    private readonly ICreator<Log, LogResponseDto> _logDtoCreator = logDtoCreator;

    public async Task<GetLogsResponseDto> Handle(GetFunctionalLoggingQuery request,
        CancellationToken cancellationToken)
    {
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }
        var jobState = await ScheduleComposeLogs(request.DossierId.Value);

        // At most 50 log entries are requested; which ones and in what order is decided by the
        // repository.
        var logs = await _dossierLoggingRepository.GetLogs(request.DossierId.Value, 50);
        var logResponseDtos = await logs.SelectAsync(_logDtoCreator.CreateAsync);

        return new GetLogsResponseDto()
        {
            JobState = jobState,
            Logs = logResponseDtos
        };
    }

    private async Task<ComposeLogsJobState> ScheduleComposeLogs(int dossierId)
    {
        using var conn = JobStorage.Current.GetConnection();

        var jobState = await GetJobState(dossierId, conn);

        // A compose job already found for this dossier, including a succeeded one still kept by
        // Hangfire, is reported instead of enqueuing a duplicate.
        if (jobState.HasValue)
        {
            return jobState.Value;
        }

        var jobId = BackgroundJob.Enqueue(() => _loggingService.ComposeAndInsert(dossierId));
        // The tag is set only after Enqueue returns. The nl-NL formatting must match the
        // formatting used in GetJobState, because the comparison there is an ordinal string match.
        conn.SetJobParameter(jobId, "ComposeLogsDossierId", dossierId.ToString(new System.Globalization.CultureInfo("nl-NL")));

        return ComposeLogsJobState.Scheduled;
    }

    /// <summary>
    /// Gets the job state for logging composition.
    /// </summary>
    private static Task<ComposeLogsJobState?> GetJobState(int dossierId, Hangfire.Storage.IStorageConnection conn)
    {
        var monitoringApi = JobStorage.Current.GetMonitoringApi();

        // Each list is read from index 0 with int.MaxValue as the count, so every job Hangfire
        // holds in that state is scanned on each request.
        var processingJobs = monitoringApi.ProcessingJobs(0, int.MaxValue);
        // Only the queue named default is read, so a compose job waiting on any other queue is not
        // seen as queued.
        var queuedJobs = monitoringApi.EnqueuedJobs("default", 0, int.MaxValue);
        var succeededJobs = monitoringApi.SucceededJobs(0, int.MaxValue);
        var failedJobs = monitoringApi.FailedJobs(0, int.MaxValue);
        var scheduledJobs = monitoringApi.ScheduledJobs(0, int.MaxValue);

        // Cleanup failed jobs that were initiated with this job type
        foreach (var job in failedJobs)
        {
            // A failed job is deleted whenever it carries the tag, whatever dossier it names. Its
            // dossier then has no live job, so the next request for that dossier enqueues afresh.
            var jobDossierId = conn.GetJobParameter(job.Key, "ComposeLogsDossierId");
            if (jobDossierId != null)
            {
                BackgroundJob.Delete(job.Key);
            }
        }

        // Cleanup faulty scheduled jobs
        foreach (var job in scheduledJobs)
        {
            var expireAt = conn.GetJobParameter(job.Key, "ExpireAt");
            var jobDossierId = conn.GetJobParameter(job.Key, "ComposeLogsDossierId");
            // Only scheduled compose jobs that lack the expiry parameter are deleted. Scheduled jobs
            // that have nothing to do with log composition are left alone.
            if (jobDossierId != null && expireAt == null)
            {
                BackgroundJob.Delete(job.Key);
            }
        }

        // Gets from the job clients its current state and
        // returns it's value if the job matches the id of the job performed 
        foreach (var job in queuedJobs)
        {
            var jobDossierId = conn.GetJobParameter(job.Key, "ComposeLogsDossierId");
            // For example, dossier 42 matches a job whose parameter is the string "42". Queued
            // jobs are checked before processing and succeeded ones, and the first match wins.
            if (jobDossierId != null && jobDossierId.Equals(dossierId.ToString(new System.Globalization.CultureInfo("nl-NL")), StringComparison.Ordinal))
            {
                return Task.FromResult<ComposeLogsJobState?>(ComposeLogsJobState.Queued);
            }
        }

        foreach (var job in processingJobs)
        {
            var jobDossierId = conn.GetJobParameter(job.Key, "ComposeLogsDossierId");
            if (jobDossierId != null && jobDossierId.Equals(dossierId.ToString(new System.Globalization.CultureInfo("nl-NL")), StringComparison.Ordinal))
            {
                return Task.FromResult<ComposeLogsJobState?>(ComposeLogsJobState.Processing);
            }
        }

        foreach (var job in succeededJobs)
        {
            var jobDossierId = conn.GetJobParameter(job.Key, "ComposeLogsDossierId");
            if (jobDossierId != null && jobDossierId.Equals(dossierId.ToString(new System.Globalization.CultureInfo("nl-NL")), StringComparison.Ordinal))
            {
                return Task.FromResult<ComposeLogsJobState?>(ComposeLogsJobState.Succeeded);
            }
        }

        // Null tells ScheduleComposeLogs that no live compose job exists, so it enqueues one.
        return Task.FromResult<ComposeLogsJobState?>(null);
    }
}
