/*
 * Synchronous contract that hands an export id off for processing; it returns void, so the caller
 * gets no completion signal.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IDossierExportProcessingDispatcher
{
    void Dispatch(Guid exportId);
}
