/*
 * Tones a StatusMessage takes; each picks its alert styling.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Atoms.StatusMessage;

public enum StatusMessageTone
{
    Info,
    Success,
    Error
}
