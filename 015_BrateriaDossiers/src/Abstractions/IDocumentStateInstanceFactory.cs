/*
 * Contract that synchronously builds a BaseDocumentState object for a given Document.
 */
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Abstractions;

public interface IDocumentStateInstanceFactory
{
    BaseDocumentState Create(Document document);
}
