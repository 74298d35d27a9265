/*
 * Contract that runs the detach operation for document ids within one dossier and returns no
 * result.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Abstractions;

public interface IDetachService
{
    Task DetachDocumentsFromRemove(List<Guid> documentIds, int dossierId);
}
