/*
 * Builds the choices for a monitor filter from the values the repository reports for faulty
 * documents. The repository returns three state collections and a list of virtual tenant ids. Each
 * tenant id is resolved to a name through a MediatR query, and the IdP tenant ids found on those
 * tenants are collected and resolved the same way. The three state collections are converted to
 * contract states, and all five lists are returned together.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using DocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Features.GetMonitorFilters;
public class GetAvailableMonitorFiltersQueryHandler : IRequestHandler<GetAvailableMonitorFiltersQuery, MonitorFilterResponseDto>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ISender _sender;
    private readonly ICreator<Domain.Enums.DocumentState, DocumentState> _documentStateCreator;
    
    public GetAvailableMonitorFiltersQueryHandler(
        IDocumentRepository documentRepository,
        ISender sender,
        ICreator<Domain.Enums.DocumentState, DocumentState> documentStateCreator)
    {
        _documentRepository = documentRepository;
        _sender = sender;
        _documentStateCreator = documentStateCreator;
    }
    
    public async Task<MonitorFilterResponseDto> Handle(GetAvailableMonitorFiltersQuery request, CancellationToken cancellationToken)
    {
        // The tuple order matters: the first item feeds States, the second ProcessStates and the
        // third ErrorStates.
        var (states, pStates, eStates, virtualTenantIds) = await _documentRepository.GetFaultyDocumentFilterValues();

        // A set is used so that an IdP tenant shared by several virtual tenants is queried and
        // listed once. For example, three virtual tenants under two IdP tenants lead to two IdP
        // queries.
        var idpTenantIdSet = new HashSet<Guid>();
        var virtualTenants = new List<VirtualTenantFilterDto>();

        foreach (var vtId in virtualTenantIds)
        {
            // One query is sent per tenant id, and each is awaited in sequence. Ids for which the
            // query returns null are left out of both lists.
            var virtualTenant = await _sender.Send(new GetVirtualTenantByIdQuery { TenantId = vtId }, cancellationToken);
            if (virtualTenant != null)
            {
                virtualTenants.Add(new VirtualTenantFilterDto { Id = vtId, Name = virtualTenant.TenantName });
                if (virtualTenant.IdpTenantId.HasValue)
                {
                    idpTenantIdSet.Add(virtualTenant.IdpTenantId.Value);
                }
            }
        }

        var idpTenants = new List<IdPTenantFilterDto>();
        // The order of IdP tenants follows the set's enumeration, not the order of the virtual
        // tenants.
        foreach (var idpTenantId in idpTenantIdSet)
        {
            var idPTenant = await _sender.Send(new GetIdPTenantByIdQuery { IdPTenantId = idpTenantId }, cancellationToken);
            if (idPTenant != null)
            {
                idpTenants.Add(new IdPTenantFilterDto { Id = idpTenantId, Name = idPTenant.IdPTenantName });
            }
        }

        return new MonitorFilterResponseDto
        {
            States = await MapStates(states),
            ProcessStates = await MapStates(pStates),
            ErrorStates = await MapStates(eStates),
            VirtualTenants = virtualTenants,
            IdPTenants = idpTenants
        };
    }
    
    /// <summary>
    /// Converts each state in input order, awaiting one at a time; an empty input gives an empty
    /// list.
    /// </summary>
    private async Task<List<DocumentState>> MapStates(IEnumerable<Domain.Enums.DocumentState> states)
    {
        var mapped = new List<DocumentState>();
        foreach (var state in states)
        {
            mapped.Add(await _documentStateCreator.CreateAsync(state));
        }
        return mapped;
    }
}
