/*
 * Gives an authenticated user the What's New text. User claims must be present, and the access is
 * logged with the user and tenant. The file service's markdown content for a fixed file name is
 * then returned unchanged in the response.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Core.Providers;
using Brateria.DossierManager.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.V1.Document.QueryHandlers;

internal sealed class GetWhatsNewQueryHandler : IRequestHandler<GetWhatsNewQuery, GetWhatsNewResponseDto>
{
    private readonly IFileService _fileService;
    private readonly IAuthenticatedCustomClaimsProvider _claimsProvider;
    private readonly ILogger<GetWhatsNewQueryHandler> _logger;
    public GetWhatsNewQueryHandler(IFileService fileService, IAuthenticatedCustomClaimsProvider claimsProvider,
        ILogger<GetWhatsNewQueryHandler> logger)
    {
        _fileService = fileService;
        _claimsProvider = claimsProvider;
        _logger = logger;
    }

    public async Task<GetWhatsNewResponseDto> Handle(GetWhatsNewQuery request, CancellationToken cancellationToken)
    {
        var userClaims = _claimsProvider.GetUserClaims();
        // Missing claims stop the request before the file service is called.
        if (userClaims == null)
        {
            throw new UnauthorizedAccessException("User is not authorized to access the Whats New.");
        }
        _logger.LogInformation("User {UserId} from tenant {TenantId} is accessing the whats new.", 
            userClaims.UserExternalId, userClaims.VirtualTenantId);
        
        var content =  await _fileService.GetMarkDownContent("WhatsNew.txt");
        // Only null counts as missing, so an empty string passes and comes back as empty content.
        if (content == null)
        {
            throw new FileNotFoundException("Whats New not found.");
        }
        
        var result = new GetWhatsNewResponseDto
        {
            Content = content
        };
        return result;
    }
}
