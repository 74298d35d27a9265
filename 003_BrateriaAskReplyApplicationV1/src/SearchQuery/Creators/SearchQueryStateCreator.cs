/*
 * Converts a domain search query state to the contract enum, the reverse of the contract-to-domain
 * state mapping. Members are paired by name, and each result is an already completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using System.Threading.Tasks;

// Aliases
using SourceType = Brateria.AskReply.Domain.Enums.SearchQueryState;
using TargetType = Brateria.AskReply.Contracts.V1.SearchQuery.Enums.SearchQueryState;

namespace Brateria.AskReply.Application.V1.SearchQuery.Creators
{
	[ScopedLifetime]
	public class SearchQueryStateCreator : ICreator<SourceType, TargetType>
	{
		public ValueTask<TargetType> CreateAsync(SourceType source)
		{
			// The five states map one to one. An undefined value falls to the discard arm and
			// throws NotSupportedException instead of producing a default state.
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
						$"DbSearchQueryState {source} is unknown"
					)
			};
		}
	}
}
