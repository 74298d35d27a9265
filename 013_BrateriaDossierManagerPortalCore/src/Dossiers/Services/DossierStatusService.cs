/*
 * Manages the dossier user status masterdata held by the settings service, through the injected
 * downstream API handler. Create, update and delete each build a command from their arguments and
 * send it. Listing fetches the status DTOs and turns each one into a view model with the injected
 * creator. The class keeps no state beyond its two injected dependencies, so its methods can be
 * called in any order.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

[ScopedLifetime]
public class DossierStatusService : IDossierStatusService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetDossierUserStatusResponseDto, DossierStatusViewModel> _statusCreator;

    public DossierStatusService(IDownstreamApiHandler downstreamApi,
        ICreator<GetDossierUserStatusResponseDto, DossierStatusViewModel> statusCreator)
    {
        _downstreamApi = downstreamApi;
        _statusCreator = statusCreator;
    }

    public async Task CreateDossierUserStatus(DisplayType displayType, bool isActive, bool withDate, string value, Guid virtualTenantId)
    {
        // All four operations use this same endpoint path, and only the handler method called
        // (post, delete, get or patch) tells them apart.
        var path = $"api/settings/v1/masterdata/dossieruserstatus";

        var command = new CreateDossierUserStatusCommand()
        {
            DisplayType = displayType,
            WithDate = withDate,
            IsActive = isActive,
            Value = value,
            VirtualTenantId = virtualTenantId
        };

        await _downstreamApi.PostAsync(command, path);
    }

    public async Task DeleteDossierUserStatus(Guid statusId)
    {
        var path = $"api/settings/v1/masterdata/dossieruserstatus";

        // Delete sends only the id, wrapped in a request DTO inside the command. The typed
        // response is requested but dropped, so callers learn nothing beyond whether the call
        // throws.
        var command = new DeleteDossierUserStatusCommand()
        {
            UserStatus = new DeleteDossierUserStatusRequestDto()
            {
                Id = statusId
            }
        };

        await _downstreamApi.DeleteAsync<DeleteDossierUserStatusCommand, DeleteDossierUserStatusResponseDto>(command, path);
    }

    public async Task<List<DossierStatusViewModel>> GetAllDossierUserStatuses(Guid? tenantId = null)
    {
        var path = $"api/settings/v1/masterdata/dossieruserstatus";

        // A null tenantId goes through unchanged as a null VirtualTenantId in the query.
        var query = new GetDossierUserStatusesQuery()
        {
            VirtualTenantId = tenantId
        };

        var statuses = await _downstreamApi.GetAsync<GetDossierUserStatusesQuery, IEnumerable<GetDossierUserStatusResponseDto>?>(query, path);

        var dossierStatuses = new List<DossierStatusViewModel>();

        // A null response gives an empty list rather than null, so callers can enumerate the
        // result without a null check.
        if (statuses != null)
        {
            foreach (var status in statuses)
            {
                // Each conversion is awaited in turn, so the view models keep the order in which
                // the API returned the DTOs.
                var dossierStatus = await _statusCreator.CreateAsync(status);
                dossierStatuses.Add(dossierStatus);
            }
        }

        return dossierStatuses;
    }

    public async Task UpdateDossierUserStatus(Guid id, DisplayType displayType, bool isActive, bool withDate, string value,
        Guid virtualTenantId)
    {
        var path = $"api/settings/v1/masterdata/dossieruserstatus";

        // Unlike delete, update puts its fields directly on the command next to the Id, and it
        // sends every field, not only the changed ones.
        var command = new UpdateDossierUserStatusCommand()
        {
            DisplayType = displayType,
            WithDate = withDate,
            IsActive = isActive,
            Value = value,
            VirtualTenantId = virtualTenantId,
            Id = id
        };

        await _downstreamApi.PatchAsync(command, path);
    }
}
