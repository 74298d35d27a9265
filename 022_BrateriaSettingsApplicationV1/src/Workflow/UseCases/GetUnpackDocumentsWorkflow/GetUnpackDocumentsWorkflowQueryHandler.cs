/*
 * Returns the unpack-documents workflow configuration. The repository's GetAsync takes no filter.
 * When GetAsync returns null, the handler throws RequiredPropertyIsNullException whose message
 * says the workflow must be created first. Otherwise the entity is mapped to the response DTO
 * through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetUnpackDocumentsWorkflow;

internal sealed class GetUnpackDocumentsWorkflowQueryHandler : IRequestHandler<GetUnpackDocumentsWorkflowQuery, GetUnpackDocumentsWorkflowResponseDto>
{
    private readonly IUnpackDocumentsWorkflowRepository _unpackDocumentsWorkflowRepository;
    /// <summary>
    /// Builds the response DTO from the UnpackDocumentsWorkflow entity.
    /// </summary>
    private readonly ICreator<UnpackDocumentsWorkflow, GetUnpackDocumentsWorkflowResponseDto> _getUnpackDocumentsWorkflowCreator;

    public GetUnpackDocumentsWorkflowQueryHandler(IUnpackDocumentsWorkflowRepository unpackDocumentsWorkflowRepository,
       ICreator<UnpackDocumentsWorkflow, GetUnpackDocumentsWorkflowResponseDto> getUnpackDocumentsWorkflowCreator)
    {
        _unpackDocumentsWorkflowRepository = unpackDocumentsWorkflowRepository;
        _getUnpackDocumentsWorkflowCreator = getUnpackDocumentsWorkflowCreator;
    }

    public async Task<GetUnpackDocumentsWorkflowResponseDto> Handle(GetUnpackDocumentsWorkflowQuery request, CancellationToken cancellationToken)
    {
        UnpackDocumentsWorkflow workflow = await _unpackDocumentsWorkflowRepository.GetAsync(cancellationToken);

        // Unlike the lookup by values, a missing workflow here is an error rather than a null
        // result. The exception is given a sentence as its argument instead of a property name.
        if (workflow == null)
        {
            throw new RequiredPropertyIsNullException("The unpack documents does not seem to be configured yet. You need to create it first.");
        }

        // The creator runs only for a non-null entity, so it never receives null.
        return await _getUnpackDocumentsWorkflowCreator.CreateAsync(workflow); 
    }
}
