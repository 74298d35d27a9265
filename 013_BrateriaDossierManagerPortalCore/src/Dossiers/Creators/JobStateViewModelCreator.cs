/*
 * Converts a compose-logs job state from the dossier contracts into the portal's
 * ComposeLogJobStateViewModel.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

[ScopedLifetime]
internal sealed class JobStateViewModelCreator : ICreator<ComposeLogsJobState, ComposeLogJobStateViewModel>
{
    /// <inheritdoc />
    public ValueTask<ComposeLogJobStateViewModel> CreateAsync(ComposeLogsJobState source)
    {
        // Four states are supported, and Succeeded maps to the differently named Success. Any
        // other value, including a number cast to the enum, throws NotSupportedException with that
        // value in the message.
        var result = source switch
        {
            ComposeLogsJobState.Succeeded => ComposeLogJobStateViewModel.Success,
            ComposeLogsJobState.Enqueued => ComposeLogJobStateViewModel.Enqueued,
            ComposeLogsJobState.Processing => ComposeLogJobStateViewModel.Processing,
            ComposeLogsJobState.Created => ComposeLogJobStateViewModel.Created,
            _ => throw new NotSupportedException($"ComposeLogsJobState {source} is unknown")
        };

        // The result is already known, so it is wrapped without any asynchronous work.
        return new ValueTask<ComposeLogJobStateViewModel>(result);
    }
}
