namespace Brateria.AskReply.Application.V1.Actions.AddToSubset;

using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Brateria.AskReply.Application.Abstractions;
using Brateria.AskReply.Domain.Enums;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using MediatR;

/// <summary>
/// Adds the documents of a batch of hits to the subset whose id is in the query's JSON data.
/// </summary>
internal sealed class AddToSubsetAction(ISender sender) : IAction
{
	public ActionPayloadType Action => ActionPayloadType.AddToSubset;

	public async Task<string?> HandleAsync(ActionContext context)
	{
		await sender.Send(new AddDocumentsToSubsetCommand
		{
			Subset = new AddDocumentsToSubsetRequestDto
			{
				SubsetId = context.PayloadJson.Deserialize<AddToSubsetActionPayload>()?.SubsetId,
				DocumentIds = context.DocumentIds.ToList()
			}
		});

		return null;
	}
}
