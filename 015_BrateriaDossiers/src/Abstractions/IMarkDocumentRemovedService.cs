/*
 * Contract to mark documents of one dossier as removed, with a refusal ground and a comment. It
 * comes in a regular variant and a system variant with identical parameters, and detachChildren is
 * a flag that concerns child documents.
 */
namespace Brateria.Dossiers.Abstractions;

public interface IMarkDocumentRemovedService
{
    Task MarkRemoved(
        List<Guid> documentIds,
        int dossierId,
        string refusalGround,
        string comment,
        bool detachChildren);

    Task MarkRemovedAsSystem(
        List<Guid> documentIds,
        int dossierId,
        string refusalGround,
        string comment,
        bool detachChildren);
}
