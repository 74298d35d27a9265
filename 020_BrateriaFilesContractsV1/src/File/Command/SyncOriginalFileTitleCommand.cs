using MediatR;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Files.Contracts.V1.File.Command
{
    /// <summary>
    /// Command to synchronize OriginalFileTitle for multiple files in a single batch operation.
    /// </summary>
    public record SyncOriginalFileTitleCommand : IRequest
    {
        /// <summary>
        /// Files to update in this batch
        /// </summary>
        [Required]
        public IReadOnlyCollection<SyncOriginalFileTitleItem>? Files { get; set; }
    }
}
