/*
 * MediatR request carrying a user-status filter under the JSON key "userStatus", with an init-only
 * property; its handler returns a plain int count.
 */
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public class CountDossiersForUserStatusCommand : IRequest<int>
{
	[JsonPropertyName("userStatus")]
	public CountDossiersForUserStatusRequestDto UserStatus { get; init; }
}
