/*
 * Job states with implicit values 0 to 3, so Created is the default.
 */
namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public enum ComposeLogJobStateViewModel
{
    Created,
    Enqueued,
    Processing,
    Success
}
