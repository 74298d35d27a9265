using MediatR;

using Brateria.Dossiers.Contracts.V1.Inventory.Dto;

using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Query;

/// <summary>
/// Bound from the query string, e.g. ?dossierId=42. The required modifier also forces code that
/// builds the query to set DossierId.
/// </summary>
public class GetInventoryConfigQuery : IRequest<GetInventoryConfigResponseDto> {
    /// <summary>
    ///     Die ID des Aktenausschnitts, für den die Verzeichnisstruktur abgefragt werden soll.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public required int DossierId { get; init; }
}
