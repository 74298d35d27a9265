/*
 * Answers the document hierarchy query for one dossier by converting the requested contract states
 * into domain states and passing them to the repository with every other filter and sort field of
 * the query. Each returned document is then converted through the document creator. Whether the
 * search also covers system notes depends on the caller's claims.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentHierarchyFromDocumentIds;

internal sealed class GetDocumentHierarchyFromDocumentIdsQueryHandler(
	IDocumentRepository documentRepository,
	ICreator<Contracts.V1.Document.Enums.DocumentState, Domain.Enums.DocumentState> stateCreator,
	ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator,
	IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
	: IRequestHandler<GetDocumentHierarchyFromDocumentIdsQuery, IEnumerable<GetDocumentResponseDto>>
{
	private readonly IDocumentRepository _documentRepository = documentRepository;
	private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator = documentCreator;
	private readonly ICreator<Contracts.V1.Document.Enums.DocumentState, Domain.Enums.DocumentState> _stateCreator = stateCreator;
	private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;

	public async Task<IEnumerable<GetDocumentResponseDto>> Handle(GetDocumentHierarchyFromDocumentIdsQuery request, CancellationToken cancellationToken)
	{
		if (request.DossierId == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.DossierId));
		}

		// A null States list stays null while an empty one becomes an empty list, so the
		// repository receives these two cases as different values.
		List<Domain.Enums.DocumentState>? dbModelStates = null;
		if (request.States != null)
		{
			dbModelStates = [];
			foreach (Contracts.V1.Document.Enums.DocumentState state in request.States)
			{
				// The states are converted one at a time, in request order.
				dbModelStates.Add(await _stateCreator.CreateAsync(state));
			}
		}

		var parentDocuments = await _documentRepository.GetDocumentHierarchyFromDocumentIds(
			request.DocumentIds,
			request.DossierId.Value,
			request.AllDocuments,
			request.SubsetId,
			request.SearchTerm,
			dbModelStates,
			request.Tags,
			request.Subsets,
			request.OrderByFieldName,
			request.SortAscending,
			request.IsRemoved,
			request.OnlyWithPageComments,
			ShouldIncludeSystemNoteSearch());

		// A null from the repository becomes an empty sequence, so callers get an empty result
		// here instead of null.
		if (parentDocuments == null)
		{
			return [];
		}

		return await parentDocuments.SelectAsync(_documentCreator.CreateAsync);
	}

	/// <summary>
	/// Returns true when the current user is a global admin or an IdP tenant admin, and false for
	/// any other user.
	/// </summary>
	private bool ShouldIncludeSystemNoteSearch()
	{
		var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
		return userClaims.IsGlobalAdmin || userClaims.IsIdpTenantAdmin;
	}
}
