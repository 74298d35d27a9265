/*
 * Switches claim logging on or off by writing the request's flag into the injected
 * AuthenticationSettings instance, which every holder of that same instance then sees.
 */
using MediatR;
using Brateria.Core.Settings;
using Brateria.Users.Contracts.V1.User.Command;

namespace Brateria.Users.V1.User.Features.ToggleLogUserClaims;

public class ToggleLogUserClaimsCommandHandler : IRequestHandler<ToggleLogUserClaimsCommand>
{
    private readonly AuthenticationSettings _authenticationSettings;

    public ToggleLogUserClaimsCommandHandler(AuthenticationSettings authenticationSettings)
    {
        _authenticationSettings = authenticationSettings;
    }

    public Task Handle(ToggleLogUserClaimsCommand request, CancellationToken cancellationToken)
    {
        // Nothing is persisted, and the change lives only in this settings object.
        _authenticationSettings.ShouldLogClaims = request.ShouldLogClaims;

        return Task.CompletedTask;
    }
}
