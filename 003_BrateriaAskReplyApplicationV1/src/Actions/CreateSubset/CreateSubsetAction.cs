namespace Brateria.AskReply.Application.V1.Actions.CreateSubset;

using System.Text.Json;
using System.Threading.Tasks;
using Brateria.AskReply.Application.Abstractions;
using Brateria.AskReply.Domain.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.V1.Subset.Features.CreateSubset;
using MediatR;

/// <summary>
/// Creates the subset named in the query's JSON data in the query's dossier, as the subset
/// controller does for the user who asked, and answers with its id for the later actions.
/// </summary>
internal sealed class CreateSubsetAction(ISender sender, IDossierRepository dossierRepository, IUserRepository userRepository) : IAction
{
	public ActionPayloadType Action => ActionPayloadType.CreateSubset;

	public async Task<string?> HandleAsync(ActionContext context)
	{
		var dossier = await dossierRepository.GetByDossierId(context.DossierId);
		var user = await userRepository.GetUserByExternalUserIdAsync(dossier.Tenant.ExternalId, context.UserId);

		var response = await sender.Send(new CreateSubsetCommand
		{
			DossierId = context.DossierId,
			SubsetName = context.PayloadJson.Deserialize<CreateSubsetActionPayload>()?.SubsetName,
			UserId = user?.Id,
			TenantId = dossier.TenantId
		});

		return JsonSerializer.Serialize(new CreateSubsetActionPayloadResult(response.SubsetId!.Value));
	}
}
