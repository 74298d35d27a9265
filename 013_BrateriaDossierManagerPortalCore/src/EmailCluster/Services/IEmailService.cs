/*
 * Returns an email cluster for a dossier, optionally around one document, with flags for end
 * points and predecessors.
 */
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;

namespace Brateria.DossierManager.Portal.Core.EmailCluster.Services;

public interface IEmailService
{
    Task<IReadOnlyCollection<EmailViewModel>> GetEmailCluster(int DossierId, Guid? DocumentId, bool OnlyGetEndPoints, bool OnlyGetPredecessors, bool IncludingPredecessors);
}
