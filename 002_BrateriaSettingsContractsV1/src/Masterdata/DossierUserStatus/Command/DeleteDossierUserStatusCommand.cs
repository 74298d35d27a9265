/*
 * A MediatR request that wraps one delete payload under the JSON key `userStatus` and is answered
 * with a DeleteDossierUserStatusResponseDto.
 */
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;

public class DeleteDossierUserStatusCommand : IRequest<DeleteDossierUserStatusResponseDto>
{
    public DeleteDossierUserStatusCommand()
    {
    }

    /// <summary>
    /// [Required] fails validation when `userStatus` is absent or null.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [JsonPropertyName("userStatus")]
    public DeleteDossierUserStatusRequestDto UserStatus { get; set; }
}
