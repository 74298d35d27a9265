using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// Command model to retrieve the user manual.
/// </summary>
public record GetUserManualCommand : IRequest<GetUserManualDto>;
