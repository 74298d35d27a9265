/*
 * MediatR command answered with CreateInventoryListResponseDto; as a class it compares by
 * reference.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public class CreateInventoryListCommand : IRequest<CreateInventoryListResponseDto>
    {
        /// <summary>
        /// Carries no [Required], so a null Request raises no annotation error.
        /// </summary>
        public CreateInventoryListRequestDto? Request { get; set; }
    }
}
