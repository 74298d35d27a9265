/*
 * Maps the contract ActionPayloadType onto the domain enum, pairing members by name. The mapping
 * is synchronous, and each result is wrapped in an already completed ValueTask to fit ICreator.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using System.Threading.Tasks;

// Aliases
using SourceType = Brateria.AskReply.Contracts.V1.SearchQuery.Enums.ActionPayloadType;
using TargetType = Brateria.AskReply.Domain.Enums.ActionPayloadType;

namespace Brateria.AskReply.Application.V1.SearchQuery.Creators
{
	[ScopedLifetime]
	public class ActionPayloadCreator
		: ICreator<SourceType, TargetType>
	{
		public ValueTask<TargetType> CreateAsync(SourceType source)
		{
			// Only SetMetaData, RemoveMetaData, Call, CreateSubset and AddToSubset are mapped. Any
			// other value, such as an integer cast to the enum, reaches the discard arm and throws
			// NotSupportedException instead of yielding a default.
			return source switch
			{
				SourceType.SetMetaData =>
					ValueTask.FromResult(
						TargetType.SetMetaData
					),
				SourceType.RemoveMetaData =>
					ValueTask.FromResult(
						TargetType.RemoveMetaData
					),
				SourceType.Call =>
					ValueTask.FromResult(
						TargetType.Call
					),
				SourceType.CreateSubset =>
					ValueTask.FromResult(
						TargetType.CreateSubset
					),
				SourceType.AddToSubset =>
					ValueTask.FromResult(
						TargetType.AddToSubset
					),
				_ =>
					throw new System.NotSupportedException(
						$"ActionPayloadTypeDto {source} is unknown"
					)
			};
		}
	}
}
