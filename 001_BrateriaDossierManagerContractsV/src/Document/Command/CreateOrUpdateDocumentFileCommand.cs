using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using MediatR;
using Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Because the members are required, every one must be set at construction. [Required] never fails
/// on the value-type members, so a DossierId of 0 or an empty Guid still passes validation.
/// </summary>
public sealed record CreateOrUpdateDocumentFileCommand : IRequest
{
    /// <summary>
    /// FileType
    /// </summary>
    [Required]
    public required FileType FileType { get; init; }
    /// <summary>
    /// File to be set.
    /// </summary>
    [Required]
    public required IFormFile File { get; init; } = null!;
    /// <summary>
    /// DossierId from which the file comes.
    /// </summary>
    [Required]
    public required int DossierId { get; init; }
    /// <summary>
    /// DocumentId from which the file comes
    /// </summary>
    [Required]
    public required Guid DocumentId { get; init; }
    /// <summary>
    /// TenantId that the request comes from
    /// </summary>
    [Required]
    public required Guid ExternalTenantId { get; init; }
}
