/*
 * Asynchronous contract to move a Document to a target DocumentState, recover it, or read its
 * current state. Document here is aliased to the domain entity type.
 */
using Brateria.Dossiers.Domain.Enums;
using Document = Brateria.Dossiers.Domain.Entities.Document;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentStateService
{
    Task TransitionToState(Document document, DocumentState toState);
    Task RecoverDocument(Document document);
    Task<DocumentState> GetState(Document document);
}
