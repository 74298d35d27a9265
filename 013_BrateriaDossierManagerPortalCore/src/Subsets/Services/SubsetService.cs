/*
 * Calls the dossiers API subset endpoints through the downstream API handler. Each method builds a
 * query or command and sends it to a URL under api/dossiers/v1/subset. Reads map the returned DTOs
 * into view models using the injected creators. A null read response counts as no data, giving an
 * empty collection, null or an empty array, while a null response on creation is an error.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Subsets.ViewModels;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Contracts.V1.Subset.Query;

namespace Brateria.DossierManager.Portal.Core.Subsets.Services;

[ScopedLifetime]
internal sealed class SubsetService : ISubsetService
{
  private readonly IDownstreamApiHandler _downstreamApi;
  private readonly ICreator<GetSubsetResponseDto, SubsetListItemViewModel> _subsetListItemCreator;
  private readonly ICreator<GetSubsetResponseDto, SubsetViewModel> _subsetCreator;

  public SubsetService(IDownstreamApiHandler downstreamApi, ICreator<GetSubsetResponseDto, SubsetListItemViewModel> subsetListItemCreator, ICreator<GetSubsetResponseDto, SubsetViewModel> subsetCreator)
  {
    _downstreamApi = downstreamApi;
    _subsetListItemCreator = subsetListItemCreator;
    _subsetCreator = subsetCreator;
  }

  /// <summary>
  /// GetByDossierId, GetById, AddDocuments and RemoveDocuments append a segment to this prefix, and
  /// CreateSubset posts to it unchanged.
  /// </summary>
  private readonly string _basePath = "api/dossiers/v1/subset";

  /// <summary>
  /// Returns the dossier's subsets as list rows in response order; a null response gives an empty
  /// list.
  /// </summary>
  public async Task<IReadOnlyCollection<SubsetListItemViewModel>> GetSubsetsByDossierId(int dossierId)
  {
    var url = $"{_basePath}/GetByDossierId";

    var query = new GetSubsetsByDossierIdQuery { DossierId = dossierId };

    var responseSubsets =
      await _downstreamApi.GetAsync<GetSubsetsByDossierIdQuery, IEnumerable<GetSubsetResponseDto>>(query, url);

    var result = new List<SubsetListItemViewModel>();
    if (responseSubsets is not null)
    {
      // Items are converted one at a time, each awaited before the next. If any item has a missing
      // Id or an unmatched status, the creator throws and the whole call fails with no partial
      // list.
      foreach (var subset in responseSubsets)
      {
        result.Add(await _subsetListItemCreator.CreateAsync(subset));
      }
    }

    return result;
  }

  /// <summary>
  /// Posts the dossier id and new name, and returns the Guid the API assigned to the new subset.
  /// </summary>
  public async Task<Guid> CreateSubset(int dossierId, string _newSubsetName)
  {
    var newSubset = new CreateSubsetCommand
    {
      Subset = new CreateSubsetRequestDto
      {
        DossierId = dossierId,
        SubsetName = _newSubsetName
      }
    };

    var response = await _downstreamApi.PostAsync<CreateSubsetCommand, CreateSubsetResponseDto>(newSubset, _basePath);

    if (response is not null)
    {
      if (response.SubsetId is not null)
      {
        return (Guid)response.SubsetId;
      }
    }

    // Reached when the response is null or has no SubsetId; both cases throw HttpRequestException
    // instead of returning a Guid.
    throw new HttpRequestException("Response was empty.");
  }

  /// <summary>
  /// Returns null when the API returns no subset. A subset that is returned still throws if its Id,
  /// SubsetName or CreatedAt is null.
  /// </summary>
  public async Task<SubsetViewModel?> GetSubsetById(Guid subsetId)
  {
    var url = $"{_basePath}/GetById";

    var query = new GetSubsetByIdQuery { SubsetId = subsetId };

    var responseSubset = await _downstreamApi.GetAsync<GetSubsetByIdQuery, GetSubsetResponseDto>(query, url);

    if (responseSubset != null)
    {
      return await _subsetCreator.CreateAsync(responseSubset);
    }

    return null;
  }

  /// <summary>
  /// All document ids go in one PATCH, and nothing is read from the response.
  /// </summary>
  public async Task AddDocumentsToSubset(Guid subsetId, IReadOnlyCollection<Guid> documentIds)
  {
    var command = new AddDocumentsToSubsetCommand
    {
      Subset = new AddDocumentsToSubsetRequestDto
      {
        SubsetId = subsetId,
        DocumentIds = documentIds
      }
    };

    var url = $"{_basePath}/AddDocuments";

    await _downstreamApi.PatchAsync(command, url);
  }

  public async Task RemoveDocumentsFromSubset(Guid subsetId, IReadOnlyCollection<Guid> documentIds)
  {
    var command = new RemoveDocumentsFromSubsetCommand
    {
      Subset = new RemoveDocumentsFromSubsetRequestDto
      {
        SubsetId = subsetId,
        DocumentIds = documentIds
      }
    };

    var url = $"{_basePath}/RemoveDocuments";

    await _downstreamApi.PatchAsync(command, url);
  }

  public async Task UpdateSubsetName(Guid subsetId, string subsetName)
  {
    var url = "api/dossiers/v1/subset/Name";

    var command = new UpdateSubsetNameCommand
    {
      Subset = new UpdateSubsetNameRequestDto
      {
        SubsetId = subsetId,
        SubsetName = subsetName
      }
    };

    await _downstreamApi.PatchAsync(command, url);
  }

  public async Task UpdateComment(Guid subsetId, string? comment)
  {
    var url = "api/dossiers/v1/subset/Comment";

    var command = new UpdateSubsetCommentCommand
    {
      Subset = new UpdateSubsetCommentRequestDto
      {
        SubsetId = subsetId,
        Comment = comment
      }
    };

    await _downstreamApi.PatchAsync(command, url);
  }

  public async Task UpdateTags(Guid subsetId, string[] tags)
  {
    var url = "api/dossiers/v1/subset/Tags";

    var command = new UpdateSubsetTagsCommand
    {
      Subset = new UpdateSubsetTagsRequestDto
      {
        SubsetId = subsetId,
        Tags = tags
      }
    };

    await _downstreamApi.PatchAsync(command, url);
  }

  /// <summary>
  /// The creators later look up this key among the setting service's status Keys, so a key missing
  /// from that list makes reading the subset back throw.
  /// </summary>
  public async Task UpdateUserStatus(Guid subsetId, Guid userStatusKey)
  {
    var url = "api/dossiers/v1/subset/UserStatus";

    var command = new UpdateUserStatusCommand
    {
      Subset = new UpdateUserStatusRequestDto
      {
        SubsetId = subsetId,
        UserStatusKey = userStatusKey
      }
    };

    await _downstreamApi.PatchAsync(command, url);
  }

  /// <summary>
  /// Whether the response or its Tags is null, the result is a non-null array, empty in that case.
  /// </summary>
  public async Task<string[]> GetUsedTagsByDossierId(int dossierId)
  {
    var url = "api/dossiers/v1/subset/GetUsedTagsByDossierId";

    var query = new GetUsedSubsetTagsByDossierIdQuery { DossierId = dossierId };

    var response = await _downstreamApi.GetAsync<GetUsedSubsetTagsByDossierIdQuery, GetTagsResponseDto>(query, url);

    if (response?.Tags is not null)
    {
      return response.Tags;
    }

    return [];
  }

  public async Task DeleteSubset(Guid id)
  {
    var url = "api/dossiers/v1/subset/Delete";

    var command = new DeleteSubsetCommand()
    {
      Subset = new DeleteSubsetRequestDto()
      {
        Id = id
      }
    };

    // The subset is identified only by id, and the returned response DTO is discarded.
    await _downstreamApi.DeleteAsync<DeleteSubsetCommand, DeleteSubsetResponseDto>(command, url);
  }
}
