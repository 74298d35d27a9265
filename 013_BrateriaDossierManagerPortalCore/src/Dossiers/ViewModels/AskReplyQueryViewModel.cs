using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// One ask-reply search query of a dossier: its text, run state and times.
/// </summary>
public record AskReplyQueryViewModel
{
    public Guid Id { get; init; }

    public string QueryName { get; init; } = string.Empty;

    public SearchQueryState State { get; init; }

    public DateTime CreatedAt { get; init; }

    public DateTime? CompletedAt { get; init; }
}
