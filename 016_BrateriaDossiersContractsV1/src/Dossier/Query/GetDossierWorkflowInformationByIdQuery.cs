/*
 * MediatR request for one dossier's workflow information within a tenant, answered with
 * GetDossierWorkflowInformationResponseDto.
 */
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public class GetDossierWorkflowInformationByIdQuery : IRequest<GetDossierWorkflowInformationResponseDto>
{
    public int? DossierId { get; set; }
    public Guid? TenantId { get; set; }
}
