/*
 * Lists document process states with values 1 to 4; no member has the value 0.
 */
namespace Brateria.DossierManager.Contracts.V1.Document.Enums;

public enum ProcessState
{
    ProcessReady = 1,
    ValidationReady = 2,
    DownloadReady = 3,
    Finalized = 4
}
