/*
 * Checks that the request has a user id and that an active user exists for it. It then asks the
 * user repository to set that user's login account and returns an empty response DTO.
 */
using MediatR;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.SetUserLoginAccount;
using DbModel;

public sealed class SetUserLoginAccountCommandHandler : IRequestHandler<SetUserLoginAccountCommand, SetUserLoginAccountResponseDto>
{
  private readonly IUserRepository _userRepository;

  public SetUserLoginAccountCommandHandler(IUserRepository userRepository)
  {
    _userRepository = userRepository;
  }

  public async Task<SetUserLoginAccountResponseDto> Handle(SetUserLoginAccountCommand request, CancellationToken cancellationToken)
  {
    // A missing id and a missing or inactive user both throw RequiredPropertyIsNullException. The
    // exception is named after the id or after dbUser.
    if (request.Id is null)
      throw new RequiredPropertyIsNullException(nameof(request.Id));
    
    var dbUser = await _userRepository.GetActiveUserByIdAsync(request.Id.Value);

    if (dbUser == null)
      throw new RequiredPropertyIsNullException(nameof(dbUser));
    
    await _userRepository.SetUserLoginAccount(dbUser);
    
    return new SetUserLoginAccountResponseDto();

  }
}
