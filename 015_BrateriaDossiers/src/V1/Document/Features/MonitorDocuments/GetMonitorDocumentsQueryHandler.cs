/*
 * Returns one page of documents that match optional state, process-state, error-state, search and
 * virtual-tenant filters, each enriched with its dossier's tenant details. The contract state
 * filters are first converted to domain states. The repository then supplies the matching dossier
 * ids and each dossier's virtual tenant id. Virtual tenants and their IdP tenants are resolved
 * through mediator queries into lookup tables, all before the page is read, so each tenant is
 * fetched once however many documents share it. Each document is then mapped to a response DTO,
 * and the result carries the total count and page count.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using DomainDocumentState = Brateria.Dossiers.Domain.Enums.DocumentState;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;

namespace Brateria.Dossiers.V1.Document.Features.MonitorDocuments;

public class GetMonitorDocumentsQueryHandler(IDocumentRepository documentRepository, ISender sender, ICreator<DomainDocumentState, DocumentState> documentStateCreator, ICreator<DocumentState, DomainDocumentState> createDocumentStateCreator) : IRequestHandler<GetMonitorDocumentsQuery, MonitorDocumentsResult>
{
    public async Task<MonitorDocumentsResult> Handle(GetMonitorDocumentsQuery request, CancellationToken cancellationToken)
    {
        // A missing page number or page size falls back to page 0 and 10 items per page.
        var page = request.Page ?? 0;
        var pageSize = request.PageSize ?? 10;

        // A null filter stays null instead of becoming an empty list, and the repository receives
        // it unchanged. Task.WhenAll runs the conversions concurrently and keeps the results in
        // input order.
        var states = request.States != null ? (await Task.WhenAll(request.States.Select(s => createDocumentStateCreator.CreateAsync(s).AsTask()))).ToList() : null;
        var processStates = request.ProcessStates != null ? (await Task.WhenAll(request.ProcessStates.Select(s => createDocumentStateCreator.CreateAsync(s).AsTask()))).ToList() : null;
        var errorStates = request.ErrorStates != null ? (await Task.WhenAll(request.ErrorStates.Select(s => createDocumentStateCreator.CreateAsync(s).AsTask()))).ToList() : null;

        // Dossier ids are gathered across every matching document, not just the requested page, so
        // the tenant lookups below cover the whole filtered set.
        var faultyDossierIds = await documentRepository.GetFaultyDocumentDossierIdsAsync(request.SearchTerm, states, processStates, errorStates, request.VirtualTenantIds);
        
        // Maps each dossier id to a nullable virtual tenant id, and dossiers without a tenant are
        // skipped below.
        var dossierVirtualTenantIds = await documentRepository.GetVirtualTenantIdsByDossierIdsAsync(faultyDossierIds);
        
        var distinctVirtualTenantIds = dossierVirtualTenantIds.Values
            .Where(v => v.HasValue)
            .Select(v => v!.Value)
            .Distinct()
            .ToList();

        var virtualTenantLookup = new Dictionary<Guid, GetVirtualTenantResponseDto>(distinctVirtualTenantIds.Count);
        
        // Sends one query per distinct tenant id, one after another. A null response is stored
        // as-is and is filtered out later.
        foreach (var tenantId in distinctVirtualTenantIds)
        {
            var virtualTenantResponse = await sender.Send(new GetVirtualTenantByIdQuery { TenantId = tenantId }, cancellationToken);
            virtualTenantLookup[tenantId] = virtualTenantResponse;
        }
        // Null responses and virtual tenants without an IdP tenant id contribute nothing here.
        var distinctIdpTenantIds = virtualTenantLookup.Values
            .Where(v => v != null && v.IdpTenantId.HasValue)
            .Select(v => v!.IdpTenantId!.Value)
            .Distinct()
            .ToList();

        var idpTenantLookup = new Dictionary<Guid, GetIdPTenantResponseDto>(distinctIdpTenantIds.Count);
        
        foreach (var idpTenantId in distinctIdpTenantIds)
        {
            var idpTenantResponse = await sender.Send(new GetIdPTenantByIdQuery { IdPTenantId = idpTenantId }, cancellationToken);
            idpTenantLookup[idpTenantId] = idpTenantResponse;
        }
        
        // Uses the same filters as the dossier-id query, so every document's dossier should appear
        // in the tenant map.
        var faultyDocuments = await documentRepository.GetFaultyDocuments(page, pageSize, request.SearchTerm, states, processStates, errorStates, request.VirtualTenantIds);

        var response = new List<MonitorDocumentResponseDto>(faultyDocuments.Count);
        
        foreach (var document in faultyDocuments)
        {
            // A dossier missing from the map gets a null tenant id, which leaves all tenant fields
            // null.
            var dossierVirtualTenantId = dossierVirtualTenantIds.TryGetValue(document.DossierId, out var vtid) ? vtid : null;
            
            string? dossierVirtualTenantName = null;
            Guid? dossierIdpTenantId = null;
            string? dossierIdpTenantName = null;
            
            // Names stay null when any link in the chain is missing. The IdP tenant id is still
            // reported even when its own lookup returned nothing.
            if (dossierVirtualTenantId.HasValue && virtualTenantLookup.TryGetValue(dossierVirtualTenantId.Value, out var virtualTenant) && virtualTenant != null)
            {
                dossierVirtualTenantName = virtualTenant.TenantName;
                dossierIdpTenantId = virtualTenant.IdpTenantId;
                
                if (dossierIdpTenantId.HasValue && idpTenantLookup.TryGetValue(dossierIdpTenantId.Value, out var idpTenant) && idpTenant != null)
                {
                    dossierIdpTenantName = idpTenant.IdPTenantName;
                }
            }
            
            var isAttachment = false;
            // A document counts as an attachment when its hierarchy string has a dot that is not
            // its last character. For example, "3.1" has the dot at 1 with length 3, and 1 < 2
            // gives true. "3." gives 1 < 1, which is false, and "3" has no dot, so it is also
            // false.
            if (!string.IsNullOrWhiteSpace(document.HierarchyString))
            {
                var dotIndex = document.HierarchyString.IndexOf('.');
                isAttachment = dotIndex >= 0 && dotIndex < document.HierarchyString.Length - 1;
            }
            
            // The state mappings inside this initializer are awaited one at a time per document.
            var startDto = new MonitorDocumentResponseDto
            {
                DocumentId = document.Id,
                DocumentNumber = document.DocumentId,
                DossierId = document.DossierId,
                DocumentName = document.FileName,
                State = await MapState(document.State),
                ProcessState = document.ProcessState.HasValue ? await MapState(document.ProcessState.Value) : null,
                ErrorState = document.ErrorState.HasValue ? await MapState(document.ErrorState.Value) : null,
                SystemNote = document.SystemNote,
                ProcessId = document.ProcessId,
                IsAttachment = isAttachment,
                OriginalFileExtension = document.OriginalFileExtension,
                VirtualTenantName = dossierVirtualTenantName,
                VirtualTenantId = dossierVirtualTenantId,
                IdPTenantName = dossierIdpTenantName,
                IdPTenantId = dossierIdpTenantId
            };

            response.Add(startDto);
        }

        // The count is taken separately with the same filters, so it reflects all matches rather
        // than this page.
        var total = await documentRepository.GetFaultyDocumentsCount(request.SearchTerm, states, processStates, errorStates, request.VirtualTenantIds);
        // Rounds up so a partial last page counts. For example, 25 documents with a page size of
        // 10 gives ceil(2.5) = 3, and 0 documents gives 0.
        var pageAmount = (int)Math.Ceiling(total / (double)pageSize);

        return new MonitorDocumentsResult
        {
            Documents = response,
            Total = total,
            PageAmount = pageAmount
        };
    }
    

    /// <summary>
    /// Converts a domain state into its contract state through the injected converter.
    /// </summary>
    private async Task<DocumentState> MapState(DomainDocumentState state)
    {
        return await documentStateCreator.CreateAsync(state);
    }
}
