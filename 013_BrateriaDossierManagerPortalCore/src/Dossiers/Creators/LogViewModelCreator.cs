/*
 * Copies a functional log entry's message and timestamp into a LogViewModel without validation.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

[ScopedLifetime]
internal sealed class LogViewModelCreator : ICreator<LogResponseDto, LogViewModel>
{
    /// <inheritdoc />
    public ValueTask<LogViewModel> CreateAsync(LogResponseDto source)
    {
        // A null Message from the DTO passes straight through, despite the view model's non-null
        // default.
        return new ValueTask<LogViewModel>(new LogViewModel
        {
            Message = source.Message,
            TimeStamp = source.TimeStamp,
        });
    }
}
