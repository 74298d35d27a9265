/*
 * Internal immutable record holding two Guid identifiers and an integer dossier id.
 */
namespace Brateria.AskReply.Application.V1.SearchQuery.Models.Results;

internal sealed record SearchQueryElasticResult(Guid DocumentId, Guid Id, int DossierId);
