/*
 * Groups a job state with the log entries shown alongside it.
 */
namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
public record LogsViewModel
{
    public ComposeLogJobStateViewModel JobState { get; set; }
    public IEnumerable<LogViewModel> Logs { get; set; }
}
