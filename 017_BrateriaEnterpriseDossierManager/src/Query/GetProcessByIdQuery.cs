/*
 * MediatR request for a single GetProcessResponseDto; Id is set after construction and fails
 * validation when null.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Query;

public record GetProcessByIdQuery() : IRequest<GetProcessResponseDto>
{
    [Required]
    public int? Id { get; set; }
}
