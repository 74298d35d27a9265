/*
 * Talks to the settings and dossier-manager HTTP APIs through IDownstreamApiHandler on behalf of
 * the portal: it reads master-data statuses and anonymize, export and unpack workflow definitions,
 * and creates or deletes workflows. Each read builds a query object plus a relative request URI,
 * lets the handler perform the GET, then passes every returned DTO through the matching injected
 * ICreator to get view models. Writes wrap their arguments in a command holding a request DTO and
 * send it with POST or DELETE, discarding the response body. The service keeps no state beyond its
 * injected dependencies.
 */
using Microsoft.AspNetCore.Http;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Settings.Query;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Query;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;

namespace Brateria.DossierManager.Portal.Core.Settings.Services
{
    [ScopedLifetime]
    internal sealed class SettingService : ISettingService
    {
        private readonly IDownstreamApiHandler _downstreamApi;
        private readonly ICreator<GetMasterdataResponseDto, MasterdataViewModel> _masterdataCreator;

        private readonly ICreator<GetDossierUserStatusResponseDto, DossierStatusViewModel>
            _dossierUserStatusCreator;
        
        private readonly ICreator<GetAnonymizeWorkflowResponseDto, AnonymizeWorkflowViewModel> _anonWorkflowCreator;
        private readonly ICreator<GetUnpackDocumentsWorkflowResponseDto, UnpackWorkflowViewModel> _unpackWorkflowCreator;
        private readonly ICreator<GetExportWorkflowResponseDto, ExportWorkflowViewModel> _exportWorkflowCreator;

        public SettingService(IDownstreamApiHandler downstreamApi,
            ICreator<GetMasterdataResponseDto, MasterdataViewModel> masterdataCreator,
            ICreator<GetDossierUserStatusResponseDto, DossierStatusViewModel> dossierUserStatusCreator,
            ICreator<GetAnonymizeWorkflowResponseDto, AnonymizeWorkflowViewModel> anonWorkflowCreator,
            ICreator<GetUnpackDocumentsWorkflowResponseDto, UnpackWorkflowViewModel> unpackWorkflowCreator,
            ICreator<GetExportWorkflowResponseDto, ExportWorkflowViewModel> exportWorkflowCreator)
        {
            _dossierUserStatusCreator = dossierUserStatusCreator;
            _downstreamApi = downstreamApi;
            _masterdataCreator = masterdataCreator;
            _anonWorkflowCreator = anonWorkflowCreator;
            _unpackWorkflowCreator = unpackWorkflowCreator;
            _exportWorkflowCreator = exportWorkflowCreator;
        }

        /// <summary>
        /// Returns the dossier user statuses as view models in the order the API sent them. A null
        /// response becomes an empty list rather than null, so callers can enumerate the result
        /// without a check.
        /// </summary>
        public async Task<IReadOnlyCollection<DossierStatusViewModel>>
            GetDossierUserStatusesByExternalTenantIdAsync()
        {
            var requestUri = $"api/settings/v1/masterdata/dossieruserstatus";

            var query = new GetDossierUserStatusesQuery();

            IEnumerable<GetDossierUserStatusResponseDto>? statusDto =
                await _downstreamApi
                    .GetAsync<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>>(
                        query, requestUri);

            List<DossierStatusViewModel> result = new List<DossierStatusViewModel>();
            if (statusDto != null)
            {
                // Each DTO is converted one after another, with an await per item; if the creator
                // throws for any item, the whole call fails and no partial list is returned.
                foreach (var dto in statusDto)
                    result.Add(await _dossierUserStatusCreator.CreateAsync(dto));
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as the dossier statuses, but the subset statuses arrive as
        /// generic master-data DTOs and go through the master-data creator, which throws when
        /// IsSystem, IsActive, Key or Value is missing.
        /// </summary>
        public async Task<IReadOnlyCollection<MasterdataViewModel>>
            GetSubsetUserStatusesByExternalTenantIdAsync()
        {
            var requestUri = $"api/settings/v1/masterdata/subsetuserstatus";

            var query = new GetSubsetUserStatusesQuery();

            IEnumerable<GetMasterdataResponseDto>? statusDto =
                await _downstreamApi
                    .GetAsync<GetSubsetUserStatusesQuery, IEnumerable<GetMasterdataResponseDto>>(
                        query, requestUri);

            List<MasterdataViewModel> result = new List<MasterdataViewModel>();
            if (statusDto != null)
            {
                foreach (var dto in statusDto)
                    result.Add(await _masterdataCreator.CreateAsync(dto));
            }

            return result;
        }

        /// <summary>
        /// Lists anonymize workflows. tenantId is passed through on the query as given, so omitting
        /// it sends a null TenantId, and how that is interpreted is left to the settings API.
        /// </summary>
        public async Task<IReadOnlyCollection<AnonymizeWorkflowViewModel>> GetAnonymizeWorkflowsAsync(Guid? tenantId = null)
        {
            var requestUri = $"api/settings/v1/workflow/anonymize";

            var query = new GetAnonymizeWorkflowsQuery() { TenantId = tenantId };

            IEnumerable<GetAnonymizeWorkflowResponseDto>? anonymizeWorkflowsDto =
                await _downstreamApi
                    .GetAsync<GetAnonymizeWorkflowsQuery, IEnumerable<GetAnonymizeWorkflowResponseDto>>(
                        query, requestUri);

            List<AnonymizeWorkflowViewModel> result = new List<AnonymizeWorkflowViewModel>();
            if (anonymizeWorkflowsDto != null)
            {
                foreach (var dto in anonymizeWorkflowsDto)
                    result.Add(await _anonWorkflowCreator.CreateAsync(dto));
            }

            return result;
        }
        
        /// <summary>
        /// Mirrors GetAnonymizeWorkflowsAsync for export workflows, using the exportdossier route
        /// and the export creator; an empty or null response gives an empty list.
        /// </summary>
        public async Task<IReadOnlyCollection<ExportWorkflowViewModel>> GetExportWorkflowsAsync(Guid? tenantId = null)
        {
            var requestUri = $"api/settings/v1/workflow/exportdossier";

            var query = new GetExportWorkflowsQuery() { TenantId = tenantId };

            IEnumerable<GetExportWorkflowResponseDto>? exportWorkflowsDto =
                await _downstreamApi
                    .GetAsync<GetExportWorkflowsQuery, IEnumerable<GetExportWorkflowResponseDto>>(
                        query, requestUri);

            List<ExportWorkflowViewModel> result = new List<ExportWorkflowViewModel>();
            if (exportWorkflowsDto != null)
            {
                foreach (var dto in exportWorkflowsDto)
                    result.Add(await _exportWorkflowCreator.CreateAsync(dto));
            }

            return result;
        }

        /// <summary>
        /// Fetches the single unpack-documents workflow. Unlike the list methods, any failure,
        /// whether from the HTTP call or from the creator rejecting the DTO, is swallowed and
        /// reported as null. That is the same value returned when the API sends no workflow, so
        /// callers cannot tell a missing workflow from a failed request.
        /// </summary>
        public async Task<UnpackWorkflowViewModel?> GetUnpackWorkflowAsync()
        {
            var requestUri = $"api/settings/v1/workflow/unpackdocuments";

            var query = new GetUnpackDocumentsWorkflowQuery();

            try
            {
                GetUnpackDocumentsWorkflowResponseDto? unpackWorkflowDto =
                    await _downstreamApi
                        .GetAsync<GetUnpackDocumentsWorkflowQuery, GetUnpackDocumentsWorkflowResponseDto>(
                            query, requestUri);

                if (unpackWorkflowDto != null)
                {
                    // The creator call sits inside the try, so its RequiredPropertyIsNullException
                    // for a missing field also ends as null.
                    return await _unpackWorkflowCreator.CreateAsync(unpackWorkflowDto);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Sends a POST to the anonymize route with the given fields wrapped in a
        /// CreateAnonymizeWorkflowCommand. The CreateAnonymizeWorkflowResponseDto the handler
        /// returns is not used, so the caller learns of failure only through whatever the handler
        /// throws.
        /// </summary>
        public async Task CreateAnonymizeWorkflow(string name, int projectId, int workflowId, int accountId, Guid tenantId)
        {
            var command = new CreateAnonymizeWorkflowCommand()
            {
                Workflow = new CreateAnonymizeWorkflowRequestDto()
                {
                    Name = name,
                    ProjectId = projectId,
                    WorkflowId = workflowId,
                    AccountId = accountId,
                    TenantId = tenantId
                }
            };
            
            var requestUri = $"api/settings/v1/workflow/anonymize";
            
            await _downstreamApi
                .PostAsync<CreateAnonymizeWorkflowCommand, CreateAnonymizeWorkflowResponseDto>(command, requestUri);
        }

        /// <summary>
        /// Works like CreateAnonymizeWorkflow, but posts to the exportdossier route with an export
        /// command.
        /// </summary>
        public async Task CreateExportWorkflow(string name, int projectId, int workflowId, int accountId, Guid tenantId)
        {
            var command = new CreateExportWorkflowCommand()
            {
                Workflow = new CreateExportWorkflowRequestDto()
                {
                    Name = name,
                    ProjectId = projectId,
                    WorkflowId = workflowId,
                    AccountId = accountId,
                    TenantId = tenantId
                }
            };
            
            var requestUri = $"api/settings/v1/workflow/exportdossier";
            
            await _downstreamApi
                .PostAsync<CreateExportWorkflowCommand, CreateExportWorkflowResponseDto>(command, requestUri);
        }

        /// <summary>
        /// Posts a create-or-update command for the unpack workflow. No tenant id is sent, just as
        /// GetUnpackWorkflowAsync reads a single workflow without one.
        /// </summary>
        public async Task CreateUnpackWorkflow(string name, int projectId, int workflowId, int accountId)
        {
            var command = new CreateOrUpdateUnpackDocumentsWorkflowCommand()
            {
                Workflow = new CreateOrUpdateUnpackDocumentsWorkflowRequestDto()
                {
                    Name = name,
                    ProjectId = projectId,
                    WorkflowId = workflowId,
                    AccountId = accountId
                }
            };
            
            var requestUri = $"api/settings/v1/workflow/unpackdocuments";
            
            await _downstreamApi
                .PostAsync<CreateOrUpdateUnpackDocumentsWorkflowCommand, CreateOrUpdateUnpackDocumentsWorkflowRequestDto>(command, requestUri);
        }

        /// <summary>
        /// Deletes an anonymize workflow by sending a DELETE with the command as payload. The id
        /// here is a Guid, unlike the int workflow id given on create, and the response DTO is
        /// discarded.
        /// </summary>
        public async Task RemoveAnonymizeWorkflow(Guid workflowId)
        {
            var command = new DeleteAnonymizeWorkflowCommand()
            {
                Workflow = new DeleteAnonymizeWorkflowRequestDto()
                {
                    WorkflowId = workflowId,
                }
            };
            
            var requestUri = $"api/settings/v1/workflow/anonymize";
            
            await _downstreamApi.DeleteAsync<DeleteAnonymizeWorkflowCommand, DeleteAnonymizeWorkflowResponseDto>(command, requestUri);
        }

        /// <summary>
        /// Export counterpart of RemoveAnonymizeWorkflow, sending the DELETE to the workflow/export
        /// route.
        /// </summary>
        public async Task RemoveExportWorkflow(Guid workflowId)
        {
            var command = new DeleteExportWorkflowCommand()
            {
                Workflow = new DeleteExportWorkflowRequestDto()
                {
                    WorkflowId = workflowId,
                }
            };
            
            var requestUri = $"api/settings/v1/workflow/export";
            
            await _downstreamApi.DeleteAsync<DeleteExportWorkflowCommand, DeleteExportWorkflowResponseDto>(command, requestUri);
        }

        /// <summary>
        /// Asks the dossier-manager API, not the settings API, for the anonymize workflow tied to
        /// one dossier within a tenant. A null response yields null, while a DTO missing a required
        /// field makes the creator throw, and that exception is not caught here.
        /// </summary>
        public async Task<AnonymizeWorkflowViewModel?> GetAnonymizeWorkflowByDossierId(int dossierId, Guid tenantId)
        {
            var requestUri = $"api/dossiermanager/v1/setting/WorkflowAnomymize";

            var query = new GetAnonymizeWorkflowByDossierIdQuery()
            {
                DossierId = dossierId,
                TenantId = tenantId
            };
            
            var workflowDto = await _downstreamApi
                .GetAsync<GetAnonymizeWorkflowByDossierIdQuery, GetAnonymizeWorkflowResponseDto>(query, requestUri);

            if (workflowDto != null)
            {
                return await _anonWorkflowCreator.CreateAsync(workflowDto);
            }

            return null;

        }
    }
}
