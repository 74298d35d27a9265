/*
 * Converts a search query state from the contract enum to the domain enum, pairing members by
 * name. Each result comes back as an already completed ValueTask, since nothing is awaited.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using System.Threading.Tasks;

namespace Brateria.AskReply.Application.V1.SearchQuery.Creators
{
	// Aliases
	using SourceType = Brateria.AskReply.Contracts.V1.SearchQuery.Enums.SearchQueryState;
	using TargetType = Brateria.AskReply.Domain.Enums.SearchQueryState;

	[ScopedLifetimeAttribute]
	public class DbSearchQueryStateCreator
		: ICreator<SourceType, TargetType>
	{
		public ValueTask<TargetType> CreateAsync(SourceType source)
		{
			// Scheduled, Throttled, InProgress, Completed and Failed map one to one. Any other
			// numeric value throws NotSupportedException, and the message names that value.
			return source switch
			{
				SourceType.Scheduled =>
					ValueTask.FromResult(
						TargetType.Scheduled
					),
				SourceType.Throttled =>
					ValueTask.FromResult(
						TargetType.Throttled
					),
				SourceType.InProgress =>
					ValueTask.FromResult(
						TargetType.InProgress
					),
				SourceType.Completed =>
					ValueTask.FromResult(
						TargetType.Completed
					),
				SourceType.Failed =>
					ValueTask.FromResult(
						TargetType.Failed
					),
				_ =>
					throw new System.NotSupportedException(
						$"SearchQueryState {source} is unknown"
					)
			};
		}
	}
}
