/*
 * Declares per-dossier access to Email records tied to documents. It covers creating them, reading
 * them by document, child or root, listing them, checking clusters and deleting them by document
 * ids or by dossier.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions
{
    public interface IEmailRepository
    {
        /// <summary>
        /// Returns a bool rather than an identifier.
        /// </summary>
        Task<bool> CreateEmailAsync(Email email);

        Task<List<Email>> GetChildEmails(Guid documentId, int dossierId);

        Task<List<Email>> GetEmails(int dossierId);

        Task<Email> GetEmailByDocumentId(Guid documentId, int dossierId);

        Task<List<Email>> GetLastEmails(int dossierId);
        Task<List<Email>> GetEmailsWithResponse(int dossierId);

        /// <summary>
        /// The result is Guid?, so a null root id is a possible answer.
        /// </summary>
        Task<Guid?> GetRootEmail(Guid documentId, int dossierId);

        Task DeleteEmails(IEnumerable<Guid> documentIds, int dossierId);

        Task<bool> HasEmailCluster(Guid documentId, int dossierId);

        Task<List<Email>> GetEmailsWithRelation(int dossierId);

        Task DeleteEmailsByDossierId(int dossierId);
    }
}
