/*
 * Fetches the users that GetAllUsersByVirtualTenantId returns for one virtual tenant and maps each
 * to a UserResponseDto with the injected user creator. The result is returned as a sequence.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.DbModel;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.GetAllUsersFromVirtualTenant;

internal sealed class GetAllUsersFromVirtualTenantQueryHandler : IRequestHandler<GetAllUsersFromVirtualTenantQuery, IEnumerable<UserResponseDto>>
{
	private readonly IVirtualTenantRepository _virtualTenantRepository;
	private readonly IUserRepository _userRepository;
	private readonly ICreator<Brateria.Users.DbModel.User, UserResponseDto> _userCreator;

	public GetAllUsersFromVirtualTenantQueryHandler(
		IVirtualTenantRepository virtualTenantRepository,
		ICreator<Brateria.Users.DbModel.User, UserResponseDto> userCreator,
		IUserRepository userRepository)
	{
		_virtualTenantRepository = virtualTenantRepository;
		_userCreator = userCreator;
		_userRepository = userRepository;
	}

	public async Task<IEnumerable<UserResponseDto>> Handle(GetAllUsersFromVirtualTenantQuery request, CancellationToken cancellationToken)
	{
		// A null TenantId throws before any repository call.
		if (request.TenantId is null)
			throw new RequiredPropertyIsNullException(nameof(request.TenantId));
		// This handler calls GetAllUsersByVirtualTenantId, while
		// GetUsersFromVirtualTenantQueryHandler calls GetUsersByVirtualTenantId with the same id.
		// Apart from that call, the two handlers match.
		var users = await _userRepository.GetAllUsersByVirtualTenantId(request.TenantId.Value);

		// The creator's CreateAsync is applied to each user through the SelectAsync extension, and
		// the awaited result is returned.
		return await users.SelectAsync(_userCreator.CreateAsync);
	}

}
