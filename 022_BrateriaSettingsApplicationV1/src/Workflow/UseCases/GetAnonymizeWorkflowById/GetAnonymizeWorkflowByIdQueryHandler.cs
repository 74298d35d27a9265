/*
 * Serves a MediatR query that fetches one anonymize workflow by its id together with an external
 * tenant id and returns it as a response DTO. Handle first rejects a query missing either id. It
 * then asks the repository for a workflow matching both values and passes the found entity to the
 * injected creator, which builds the DTO. A null result from the lookup becomes a
 * KeyNotFoundException, so the creator only ever receives a found entity.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetAnonymizeWorkflowById;

internal sealed class GetAnonymizeWorkflowByIdQueryHandler : IRequestHandler<GetAnonymizeWorkflowByIdQuery, GetAnonymizeWorkflowResponseDto>
{
    private readonly IAnonymizeWorkflowRepository _anonymizeWorkflowRepository;
    private readonly ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> _anonymizeWorkflowResponseDtoCreator;

    public GetAnonymizeWorkflowByIdQueryHandler(IAnonymizeWorkflowRepository anonymizeWorkflowRepository,
        ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> anonymizeWorkflowResponseDtoCreator)        
    {
        _anonymizeWorkflowRepository = anonymizeWorkflowRepository;
        _anonymizeWorkflowResponseDtoCreator = anonymizeWorkflowResponseDtoCreator;
    }

    public async Task<GetAnonymizeWorkflowResponseDto> Handle(GetAnonymizeWorkflowByIdQuery request, CancellationToken cancellationToken)
    {
        // Both ids are nullable on the query, so this check and the next keep the later .Value
        // reads from throwing InvalidOperationException and name the missing property instead.
        if (!request.Id.HasValue)
        {
            throw new RequiredPropertyIsNullException($"{nameof(request.Id)}");
        }

        if (!request.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ExternalTenantId));
        }

        // The repository call takes both the id and the external tenant id, but the not-found
        // message reports only the id.
        AnonymizeWorkflow workflow = await _anonymizeWorkflowRepository.FindByIdAndExternalTenantIdAsync(request.Id.Value, request.ExternalTenantId.Value, cancellationToken)
            ?? throw new KeyNotFoundException($"Anonymize workflow with id {request.Id.Value} was not found.");

        return await _anonymizeWorkflowResponseDtoCreator.CreateAsync(workflow);
    }
}
