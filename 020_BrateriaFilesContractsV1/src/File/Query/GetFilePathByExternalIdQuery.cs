using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Files.Contracts.V1.File.Query;

/// <summary>
/// Represents a query request to retrieve a specific file path by its external identifier.
/// </summary>
public record GetFilePathByExternalIdQuery : IRequest<string>
{
    /// <summary>
    ///     Gets or sets the external identifier of the file to retrieve.
    /// </summary>
    /// <remarks>
    ///     This value must uniquely identify a file in the system.
    ///     It is required for the operation to retrieve the file's path.
    /// </remarks>
    /// <value>
    ///     A globally unique identifier (GUID) referencing the file. Must not be null.
    /// </value>
    /// <example>
    /// "2d77b7e3-187b-43b0-85ea-dad595a89661"
    /// </example>
    [Required]
    [FromQuery(Name = "externalId")]
    public Guid? ExternalId { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether the file should be extracted (e.g. downloaded, moved, or otherwise processed)
    ///     during the operation associated with this model.
    /// </summary>
    /// <value>
    ///     <c>true</c> if the file should be extracted; otherwise, <c>false</c>.
    /// </value>
    /// <remarks>
    ///     This flag is typically required for operations that need to access or manipulate file contents physically.
    ///     The meaning of "extract" depends on context — it may include decryption, conversion, or copying to a temporary location.
    /// </remarks>
    [Required]
    [FromQuery(Name = "shouldExtract")]
    public bool ShouldExtract { get; set; } = false;
}
