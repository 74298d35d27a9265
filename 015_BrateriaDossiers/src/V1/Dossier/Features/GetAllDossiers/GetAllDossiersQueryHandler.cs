/*
 * Returns a page of the dossiers the caller may see, based on the caller's claims. Without a
 * virtual tenant id and a user external id, the result is empty. Administrators get tenant-wide
 * results and a tenant-wide count from the dossier repository. Other users get the dossiers linked
 * to their user record plus those reached through each group in their claims, merged and distinct
 * by id. Their total comes from the user repository's filtered count.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Users.Contracts.V1.Group.Query;

namespace Brateria.Dossiers.V1.Dossier.Features.GetAllDossiers;

internal sealed class GetAllDossiersQueryHandler : 
	IRequestHandler<GetAllDossiersQuery, GetDossiersResult>
{
	private readonly IUserRepository _userRepository;
	private readonly IDossierRepository _dossierRepository;
	private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
	private readonly ISender _sender;
	private readonly Common.Crosscutting.Interfaces.ICreator<Domain.Entities.Dossier, GetDossierResponseDto> _dossierCreator;
	public GetAllDossiersQueryHandler(
		IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
		Common.Crosscutting.Interfaces.ICreator<Domain.Entities.Dossier, GetDossierResponseDto> dossierCreator,
		IUserRepository userRepository,
		IDossierRepository dossierRepository,
		ISender sender)
	{
		_authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
		_dossierCreator = dossierCreator;
		_userRepository = userRepository;
		_dossierRepository = dossierRepository;
		_sender = sender;
	}

	public async Task<GetDossiersResult> Handle(GetAllDossiersQuery request, CancellationToken cancellationToken)
	{
		var authenticatedUserCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
		// If either claim is missing, an empty result is returned without touching any repository.
		if (!authenticatedUserCustomClaims.VirtualTenantId.HasValue || !authenticatedUserCustomClaims.UserExternalId.HasValue)
		{
			return new GetDossiersResult();
		}

		// Any one of the three admin flags is enough to take the tenant-wide path.
		if (authenticatedUserCustomClaims.IsGlobalAdmin 
		    || authenticatedUserCustomClaims.IsIdpTenantAdmin 
		    || authenticatedUserCustomClaims.IsTenantAdministrator)
		{
            return await GetDossiersAsAdmin(
				authenticatedUserCustomClaims.VirtualTenantId.Value, 
                request.SearchTerm,
                request.StatusIds,
                request.SelectedDeadlines,
                request.PageNumber, 
                request.PageSize);
        }

		// The user repository applies the search, status, deadline and paging filters. A user who
		// is not found gets an empty result.
		var user = await _userRepository.GetUserIncludingFilteredDossiers(
			authenticatedUserCustomClaims.VirtualTenantId.Value,
			authenticatedUserCustomClaims.UserExternalId.Value,
			request.SearchTerm,
            request.StatusIds,
            request.SelectedDeadlines,
            request.PageNumber, 
            request.PageSize);
		if (user == null)
		{
			return new GetDossiersResult();
		}

		// Each loaded dossier is mapped to a response DTO through the creator.
		var allDossiersReponseDto = await user.UnifiedDossiers.SelectAsync(_dossierCreator.CreateAsync);

		// Each group name in the claims is resolved within the virtual tenant, and a group that
		// cannot be found adds nothing.
		foreach (var group in authenticatedUserCustomClaims.Groups)
		{
			var groupResponse = await _sender.Send(new GetGroupByNameAndVirtualTenantIdQuery()
			{
                ExternalId = group,
				VirtualTenantId = authenticatedUserCustomClaims.VirtualTenantId.Value,

			}, cancellationToken);

			if (groupResponse != null) {
                // The group query carries the group id, search term, status ids and tenant.
                var dossiersFromGroup = await _sender.Send(new GetAllDossiersByGroupIdCommand()
				{
					Group = new GetAlDossiersByGroupIdRequestDto()
					{
						GroupId = groupResponse.GroupId,
						SearchTerm = request.SearchTerm,
						StatusIds = request.StatusIds,
                        ExternalTenantId = authenticatedUserCustomClaims.VirtualTenantId.Value,
                    },
                }, cancellationToken);

				//needed to avoid duplicated dossiers (when user has access to same dossier twice, by user and group access)
				allDossiersReponseDto = allDossiersReponseDto.Concat(dossiersFromGroup).DistinctBy(x => x.Id);
            }
		}
        
		// The total is counted with the same search, status and deadline filters as the page
		// query, but without paging.
		var total = await _userRepository.CountUserFilteredDossiers(
			authenticatedUserCustomClaims.VirtualTenantId.Value,
			authenticatedUserCustomClaims.UserExternalId.Value,
			request.SearchTerm,
            request.StatusIds,
            request.SelectedDeadlines);

		return new GetDossiersResult
		{
			Dossiers = allDossiersReponseDto.ToList(),
			Total = total,
			PageAmount = Math.Max((total - 1) / (request.PageSize ?? 10), 0)
        };
	}

    /// <summary>
    /// Both the list and the count come from the dossier repository with the same filters,
    /// restricted only by tenant.
    /// </summary>
    private async Task<GetDossiersResult> GetDossiersAsAdmin(
		Guid externalTenantId, 
		string? searchTerm, 
		List<Guid>? statusIds,
        List<Contracts.V1.Dossier.Enums.DeadlineStatus>? selectedDeadlines,
        int? pageNumber, 
		int? pageSize)
	{
		var dossiers = await _dossierRepository.GetDossiersAsync(
			externalTenantId, 
            searchTerm, 
            statusIds, 
            selectedDeadlines,
            pageNumber, 
            pageSize);

		var result = await dossiers.SelectAsync(_dossierCreator.CreateAsync);
		
		var total = await _dossierRepository.GetTotalDossierCountAsync(
			externalTenantId, 
            searchTerm,
            statusIds,
            selectedDeadlines);

		return new GetDossiersResult
		{
			Dossiers = result.ToList(),
			Total = total,
			PageAmount = Math.Max((total - 1) / (pageSize ?? 10), 0),
		};
	}
}
