using Hangfire;
using Hangfire.InMemory;
using Hangfire.States;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;

namespace Brateria.Tests.Dossiers.Dossier;

/// <summary>
/// The compare job of a dossier as the background job storage holds it: found by the dossier id
/// the compare stored on the job, and reported by the state it is in.
/// </summary>
[Collection("Hangfire job storage")]
public sealed class CompareJobStateTests
{
    [Fact]
    public async Task The_compare_job_of_a_dossier_is_reported_by_its_state_and_other_dossiers_have_none()
    {
        using var host = await DossierHost.StartAsync();
        var storage = new InMemoryStorage();
        JobStorage.Current = storage;
        var client = new BackgroundJobClient(storage);
        using (var connection = storage.GetConnection())
        {
            connection.SetJobParameter(client.Create(() => Console.WriteLine("compare"), new EnqueuedState("default")), "CompareDocumentsDossierId", "7");
            connection.SetJobParameter(client.Create(() => Console.WriteLine("compare"), new SucceededState(null, 10, 20)), "CompareDocumentsDossierId", "9");
        }

        var enqueued = await host.Send(new GetCompareJobStateQuery { DossierId = 7 });
        var succeeded = await host.Send(new GetCompareJobStateQuery { DossierId = 9 });
        var other = await host.Send(new GetCompareJobStateQuery { DossierId = 8 });

        Assert.Equal(CompareDocumentsJobState.Enqueued, enqueued.JobState);
        Assert.Equal(CompareDocumentsJobState.Succeeded, succeeded.JobState);
        Assert.Null(other.JobState);
    }
}
