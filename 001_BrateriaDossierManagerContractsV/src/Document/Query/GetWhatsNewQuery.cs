/*
 * A MediatR request with no parameters, whose handler returns a GetWhatsNewResponseDto.
 */
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Query;

public record GetWhatsNewQuery: IRequest<GetWhatsNewResponseDto>;
