/*
 * Contract that asynchronously moves the documents of one dossier, identified only by its id.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentStatsService
{
    Task MoveDossierDocuments(int dossierId);
}
