/*
 * MediatR command wrapping the e-mail headers under the email field; [Required] rejects a missing
 * or null value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Emails.Command;

public record CreateEmailCommand : IRequest<CreateEmailResponseDto>
{
    [Required]
    [JsonPropertyName("email")]
    public CreateEmailRequestDto? Email { get; set; }
}
