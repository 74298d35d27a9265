/*
 * Turns a query for one dossier into its account, workflow and project ids, looked up within the
 * tenant given in the request.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierWorkflowInformationById;

using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

/// <summary>
/// Handler for getting the workflow information for a dossier by ID.
/// </summary>
internal sealed class GetDossierWorkflowInformationByIdQueryHandler : IRequestHandler<GetDossierWorkflowInformationByIdQuery, GetDossierWorkflowInformationResponseDto>
{
    private readonly IDossierRepository _dossierRepository;

    public GetDossierWorkflowInformationByIdQueryHandler(IDossierRepository dossierRepository)
    {
        _dossierRepository = dossierRepository;
    }

    /// <inheritdoc />
    public async Task<GetDossierWorkflowInformationResponseDto> Handle(GetDossierWorkflowInformationByIdQuery request, CancellationToken cancellationToken)
    {
        // Both ids are nullable on the query, so each is checked before its value is read, and the
        // dossier id is checked first.
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }

        if (!request.TenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.TenantId));
        }

        // The tenant id is passed along with the dossier id, so a dossier is found only within the
        // tenant named in the request.
        Dossier? dossier = await _dossierRepository.GetDossierByIdAsync(request.TenantId.Value, request.DossierId.Value);

        // An unknown dossier raises the same exception type as a missing input, named with the
        // literal "response" rather than a property.
        if (dossier == null)
        {
            throw new RequiredPropertyIsNullException("response");
        }

        // Only these three ids are copied from the entity into the result.
        var response = new GetDossierWorkflowInformationResponseDto()
        {
            AccountId = dossier.AccountId,
            WorkflowId = dossier.WorkflowId,
            ProjectId = dossier.ProjectId,
        };

        return response;
    }
}
