/*
 * Returns the user manual PDF to an authenticated user. User claims must be present, and the
 * access is logged with the user's external id and tenant. The file service then supplies the
 * stream under a fixed name, which is also used as the download name.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.DossierManager.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.V1.Document.QueryHandlers;

public class GetUserManualQueryHandler : IRequestHandler<GetUserManualCommand, GetUserManualDto>
{
    private readonly IFileService _fileService;
    private readonly IAuthenticatedCustomClaimsProvider _claimsProvider;
    private readonly ILogger<GetUserManualQueryHandler> _logger;
    public GetUserManualQueryHandler(IFileService fileService, IAuthenticatedCustomClaimsProvider claimsProvider,
        ILogger<GetUserManualQueryHandler> logger)
    {
        _fileService = fileService;
        _claimsProvider = claimsProvider;
        _logger = logger;
    }

    public async Task<GetUserManualDto> Handle(GetUserManualCommand request, CancellationToken cancellationToken)
    {
        var userClaims = _claimsProvider.GetUserClaims();
        // Without claims there is no user or tenant to log, so the request is refused before the
        // file service is called.
        if (userClaims == null)
        {
            throw new UnauthorizedAccessException("User is not authorized to access the manual.");
        }
        _logger.LogInformation("User {UserClaims.UserExternalId} from tenant {UserClaims.VirtualTenantId} is accessing the manual.", 
            userClaims.UserExternalId,userClaims.VirtualTenantId);
        
        // The returned stream goes straight into the DTO and this handler never disposes it, so
        // whatever writes the response owns it.
        var stream =  await _fileService.GetManualAsync("UserManual.pdf");
        if (stream == null)
        {
            throw new FileNotFoundException("User manual not found.");
        }
        
        var result = new GetUserManualDto
        {
            FileContent = stream,
            FileName = "UserManual.pdf"
        };
        return result;
    }
}
