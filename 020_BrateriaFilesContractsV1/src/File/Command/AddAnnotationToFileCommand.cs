using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Files.Contracts.V1.Document.Enums;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Files.Contracts.V1.File.Command
{
    /// <summary>
    /// Has no response type, so MediatR returns Unit to the sender.
    /// </summary>
    public record AddAnnotationToFileCommand : IRequest
    {
        /// <summary>
        /// Nullable so a value missing from the request stays null and fails [Required] instead of
        /// becoming 0.
        /// </summary>
        [Required]
        public int? DossierId { get; set; }

        /// <summary>
        /// [Required] only rejects null; it does not validate the DTO's own fields.
        /// </summary>
        [Required]
        public CreateInventoryResponseDto? Inventory { get; set; }

        /// <summary>
        /// Required, to address the folder inside the container holding output files
        /// </summary>
        [Required]
        public string? FolderRoot { get; set; }

        /// <summary>
        /// The tenant hosting the index
        /// </summary>
        [Required]
        public Guid? TenantId { get; set; }
        
        /// <summary>
        /// Optionally address another tenant for scoped updating
        /// </summary>
        public Guid? VirtualTenantId { get; set; }

        /// <summary>
        /// Where the annotation should be placed on each scanned image (top or bottom)
        /// </summary>
        public AnnotationPosition AnnotationPosition { get; set; }

        /// <summary>
        /// Whether an index annotation should be visible
        /// </summary>
        public bool? IncludeIndexAnnotation { get; set; }

        /// <summary>
        /// Whether page numbers should be visible 
        /// </summary>
        public bool? IncludePageNumbers { get; set; }

        /// <summary>
        /// Whether the filename should be visible
        /// </summary>
        public bool IncludeFilename { get; set; } = false;
    }
}
