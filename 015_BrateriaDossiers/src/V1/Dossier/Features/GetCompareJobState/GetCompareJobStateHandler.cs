/*
 * Reports the background-job state of a dossier's document comparison by searching Hangfire's
 * monitoring lists. Handle opens a storage connection from the global JobStorage.Current and
 * passes it to GetCompareDocumentsJobState, which reads each job's "CompareDocumentsDossierId"
 * parameter through that connection. The lists are searched in a fixed order: enqueued, scheduled,
 * processing, succeeded, then failed. The first job whose parameter matches decides the state. The
 * connection is disposed once the search finishes or throws.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Hangfire;
using Hangfire.States;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;

namespace Brateria.Dossiers.V1.Dossier.Features.GetCompareJobState;

internal sealed class GetCompareJobStateHandler : IRequestHandler<GetCompareJobStateQuery, GetCompareJobStateDto>
{
    private readonly ILogger<GetCompareJobStateHandler> _logger;

    public GetCompareJobStateHandler(ILogger<GetCompareJobStateHandler> logger)
    {
        _logger = logger;
    }

    public async Task<GetCompareJobStateDto> Handle(GetCompareJobStateQuery request, CancellationToken cancellationToken)
    {
        // JobStorage.Current is static global state, so Hangfire storage must be configured before
        // this handler runs.
        var conn = JobStorage.Current.GetConnection();
        try
        {
            // Use GetCompareDocumentsJobState to get the actual job state
            var response = await GetCompareDocumentsJobState(request.DossierId, conn);

            return new GetCompareJobStateDto
            {
                JobState = response
            };
        }
        finally
        {
            // Dispose runs in finally, so the connection is released even when a monitoring call
            // throws during the search.
            conn?.Dispose();
        }
    }

/// <summary>
/// The search order sets precedence. A dossier with an old failed job and a new enqueued job
/// reports Enqueued, because the enqueued list is checked first. All the work is synchronous, and
/// the result is wrapped in a completed Task.
/// </summary>
private static Task<CompareDocumentsJobState?> GetCompareDocumentsJobState(int dossierId, IStorageConnection conn)
{
    var monitoringApi = JobStorage.Current.GetMonitoringApi();
    
    // Check for enqueued jobs
    var enqueuedJobs = monitoringApi.EnqueuedJobs("default", 0, int.MaxValue);
    // Only the "default" queue is read, so comparison jobs placed on any other queue are not found
    // here. A count of int.MaxValue fetches the whole list.
    foreach (var job in enqueuedJobs)
    {
        var param = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
        // The dossier id is formatted with the invariant culture and compared ordinally, so
        // dossier 42 matches only the exact string "42", not "042" or " 42".
        if (param != null && param.Equals(dossierId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            return Task.FromResult<CompareDocumentsJobState?>(CompareDocumentsJobState.Enqueued);
        }
    }
    
    // Check for scheduled jobs (delayed jobs are NOT in enqueued)
    var scheduledJobs = monitoringApi.ScheduledJobs(0, int.MaxValue);
    foreach (var job in scheduledJobs)
    {
        var param = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
        if (param != null && param.Equals(dossierId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            // Scheduled/delayed jobs are reported as enqueued
            return Task.FromResult<CompareDocumentsJobState?>(CompareDocumentsJobState.Enqueued);
        }
    }
    
    // Check for processing jobs
    var processingJobs = monitoringApi.ProcessingJobs(0, int.MaxValue);
    // A running job is found here only if no enqueued or scheduled job carries the same id.
    foreach (var job in processingJobs)
    {
        var param = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
        if (param != null && param.Equals(dossierId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            return Task.FromResult<CompareDocumentsJobState?>(CompareDocumentsJobState.Processing);
        }
    }
    
    // Check for succeeded jobs
    var succeededJobs = monitoringApi.SucceededJobs(0, int.MaxValue);
    // Succeeded is checked before failed. If one run failed and a later run succeeded, the dossier
    // reports Succeeded.
    foreach (var job in succeededJobs)
    {
        var param = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
        if (param != null && param.Equals(dossierId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            return Task.FromResult<CompareDocumentsJobState?>(CompareDocumentsJobState.Succeeded);
        }
    }
    
    // Check for failed jobs
    var failedJobs = monitoringApi.FailedJobs(0, int.MaxValue);
    foreach (var job in failedJobs)
    {
        var param = conn.GetJobParameter(job.Key, "CompareDocumentsDossierId");
        if (param != null && param.Equals(dossierId.ToString(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal))
        {
            return Task.FromResult<CompareDocumentsJobState?>(CompareDocumentsJobState.Failed);
        }
    }
    
    // Null means no job in any searched list carries this dossier id. The DTO is then returned
    // with a null JobState.
    return Task.FromResult<CompareDocumentsJobState?>(null);
}
}
