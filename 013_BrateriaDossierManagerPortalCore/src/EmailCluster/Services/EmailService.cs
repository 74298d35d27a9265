/*
 * Fetches a dossier's emails from the downstream API with the caller's filters and maps each
 * response to a view model. It then collapses repeated message ids and recomputes reply levels
 * from InReplyTo links. A null response yields an empty list.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Query;

namespace Brateria.DossierManager.Portal.Core.EmailCluster.Services;

[ScopedLifetime]
internal sealed class EmailService(
	IDownstreamApiHandler downstreamApi,
	ICreator<GetEmailResponseDto, EmailViewModel> emailCreator)
	: IEmailService
{
	public async Task<IReadOnlyCollection<EmailViewModel>> GetEmailCluster(int DossierId, Guid? DocumentId, bool OnlyGetEndPoints, bool OnlyWithRelation, bool IncludingPredecessors)
	{
		const string EndPoint = "api/dossiers/v1/email/getEmails";

		GetEmailsQuery query = new()
		{
			DossierId = DossierId,
			DocumentId = DocumentId,
			OnlyGetEndPoints = OnlyGetEndPoints,
			OnlyWithRelation = OnlyWithRelation,
			IncludingPredecessors = IncludingPredecessors
		};

		IEnumerable<GetEmailResponseDto>? response = await downstreamApi
			.GetAsync<GetEmailsQuery, IEnumerable<GetEmailResponseDto>>(query, EndPoint);

		List<EmailViewModel> result = new();

		if (response is null)
		{
			return result;
		}

		foreach (GetEmailResponseDto source in response)
		{
			result.Add(await emailCreator.CreateAsync(source));
		}

		return UpdateReplyLevels(result);
	}

	private static List<EmailViewModel> UpdateReplyLevels(List<EmailViewModel> emails)
	{
		if (emails is null || emails.Count == 0)
		{
			return new List<EmailViewModel>();
		}

		// Emails sharing an Id collapse to the first one seen, which records the copy count, so
		// three copies keep one with DuplicateCount 3. This also keeps the dictionary keys below
		// unique.
		List<EmailViewModel> deduplicatedEmails = [.. emails
			.GroupBy(e => e.Id)
			.Select(g =>
			{
				EmailViewModel first = g.First();
				first.DuplicateCount = g.Count();
				return first;
			})];

		Dictionary<string, EmailViewModel> lookup = deduplicatedEmails.ToDictionary(e => e.Id, e => e);

		// Levels are set in list order. A reply with a known parent gets that parent's current
		// Level plus one, so an earlier parent gives its recomputed level and a later one its
		// thread-index level. An email with no known parent becomes level 1.
		foreach (EmailViewModel WithRelation in deduplicatedEmails)
		{
			if (WithRelation.InReplyTo != null && lookup.TryGetValue(WithRelation.InReplyTo, out EmailViewModel? parent))
			{
				WithRelation.Level = parent.Level + 1;
			}
			else
			{
				WithRelation.Level = 1;
			}

			lookup[WithRelation.Id] = WithRelation;
		}

		return deduplicatedEmails;
	}
}
