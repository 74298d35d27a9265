using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Emails.Dto;

/// <summary>
/// The headers of an e-mail document; To and CC hold the addresses as the mail header gives them.
/// </summary>
public record CreateEmailRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [JsonPropertyName("messageId")]
    public string? MessageId { get; set; }

    [JsonPropertyName("inReplyTo")]
    public string? InReplyTo { get; set; }

    [JsonPropertyName("threadIndex")]
    public string? ThreadIndex { get; set; }

    [JsonPropertyName("timeStamp")]
    public DateTime? TimeStamp { get; set; }

    [JsonPropertyName("from")]
    public string? From { get; set; }

    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("to")]
    public string? To { get; set; }

    [JsonPropertyName("cC")]
    public string? CC { get; set; }
}
