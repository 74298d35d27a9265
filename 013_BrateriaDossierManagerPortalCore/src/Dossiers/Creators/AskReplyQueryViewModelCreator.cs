using Brateria.AskReply.Contracts.V1.SearchQuery.Response;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

/// <summary>
/// Maps one ask-reply search query to its row; a query without text shows as an empty name.
/// </summary>
[ScopedLifetime]
internal sealed class AskReplyQueryViewModelCreator : ICreator<GetSearchQueryResponseDto, AskReplyQueryViewModel>
{
    public ValueTask<AskReplyQueryViewModel> CreateAsync(GetSearchQueryResponseDto source)
    {
        return ValueTask.FromResult(new AskReplyQueryViewModel
        {
            Id = source.Id,
            QueryName = source.Query ?? string.Empty,
            State = source.State,
            CreatedAt = source.CreatedOn,
            CompletedAt = source.CompletedOn
        });
    }
}
