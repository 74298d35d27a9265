/*
 * MediatR command carrying a group payload with no JSON name or validation attributes.
 */
using MediatR;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.Contracts.V1.Group.Command
{
    public class DeleteGroupCommand : IRequest<DeleteGroupResponseDto>
    {
        public DeleteGroupRequestDto Group { get; set; }
    }
}
