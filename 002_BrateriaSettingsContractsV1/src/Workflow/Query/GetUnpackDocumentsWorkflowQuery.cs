/*
 * Parameterless MediatR request answered with one GetUnpackDocumentsWorkflowResponseDto. Because
 * it is a record with no members, all instances compare equal.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Query;

public record GetUnpackDocumentsWorkflowQuery : IRequest<GetUnpackDocumentsWorkflowResponseDto>
{
}
