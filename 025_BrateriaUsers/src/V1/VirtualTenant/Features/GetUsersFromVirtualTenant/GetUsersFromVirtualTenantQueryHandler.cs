/*
 * Fetches the users that GetUsersByVirtualTenantId returns for one virtual tenant and maps each to
 * a UserResponseDto with the injected user creator. The result is returned as a sequence.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.VirtualTenant.Features.GetUsersFromVirtualTenant;
using DbModel;
using Contracts.V1.User.Dto;
using Contracts.V1.VirtualTenant.Query;

internal sealed class GetUsersFromVirtualTenantQueryHandler : IRequestHandler<GetUsersFromVirtualTenantQuery, IEnumerable<UserResponseDto>>
{
	private readonly IVirtualTenantRepository _virtualTenantRepository;
	private readonly IUserRepository _userRepository;
	private readonly ICreator<DbModel.User, UserResponseDto> _userCreator;

	public GetUsersFromVirtualTenantQueryHandler(
		IVirtualTenantRepository virtualTenantRepository,
		ICreator<DbModel.User, UserResponseDto> userCreator,
		IUserRepository userRepository)
	{
		_virtualTenantRepository = virtualTenantRepository;
		_userCreator = userCreator;
		_userRepository = userRepository;
	}

	public async Task<IEnumerable<UserResponseDto>> Handle(GetUsersFromVirtualTenantQuery request, CancellationToken cancellationToken)
	{
		// A null TenantId throws RequiredPropertyIsNullException before the repository is called.
		if (request.TenantId is null)
			throw new RequiredPropertyIsNullException(nameof(request.TenantId));
		// This handler calls GetUsersByVirtualTenantId, whereas
		// GetAllUsersFromVirtualTenantQueryHandler calls GetAllUsersByVirtualTenantId.
		var users = await _userRepository.GetUsersByVirtualTenantId(request.TenantId.Value);
		
		// Each user is converted by the creator's CreateAsync through SelectAsync, and the awaited
		// result is returned.
		return await users.SelectAsync(_userCreator.CreateAsync);
	}

}
