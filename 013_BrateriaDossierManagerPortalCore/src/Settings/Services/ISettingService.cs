/*
 * Declares the portal's settings contract: reading dossier and subset user statuses, and listing,
 * creating and removing anonymize, export and unpack workflow entries.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Settings.Services;

public interface ISettingService
{
    public Task<IReadOnlyCollection<DossierStatusViewModel>> GetDossierUserStatusesByExternalTenantIdAsync();

    public Task<IReadOnlyCollection<MasterdataViewModel>> GetSubsetUserStatusesByExternalTenantIdAsync();

    /// <summary>
    /// The tenant id is optional and defaults to null, so callers may omit it.
    /// </summary>
    public Task<IReadOnlyCollection<AnonymizeWorkflowViewModel>> GetAnonymizeWorkflowsAsync(
        Guid? tenantId = null);

    public Task<IReadOnlyCollection<ExportWorkflowViewModel>> GetExportWorkflowsAsync(
        Guid? tenantId = null);

    public Task<UnpackWorkflowViewModel> GetUnpackWorkflowAsync();

    /// <summary>
    /// Creation takes integer project, workflow and account ids plus a tenant; unpack creation
    /// takes no tenant, and its getter returns one view model rather than a collection.
    /// </summary>
    public Task CreateAnonymizeWorkflow(string name, int projectId, int workflowId, int accountId, Guid tenantId);
    public Task CreateExportWorkflow(string name, int projectId, int workflowId, int accountId, Guid tenantId);
    public Task CreateUnpackWorkflow(string name, int projectId, int workflowId, int accountId);
    public Task RemoveAnonymizeWorkflow(Guid workflowId);
    public Task RemoveExportWorkflow(Guid workflowId);
    public Task<AnonymizeWorkflowViewModel> GetAnonymizeWorkflowByDossierId(int dossierId, Guid tenantId);
}
