/*
 * One activity record: which document in which dossier, when, by which user and IP address, and
 * what kind of action.
 */
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record GetDocumentActivityDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
    
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }
    
    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }
    
    /// <summary>
    /// The JSON key is lowercase "timestamp" while the property is TimeStamp.
    /// </summary>
    [JsonPropertyName("timestamp")]
    public DateTime TimeStamp { get; set; }
    
    [JsonPropertyName("userName")]
    public string UserName { get; set; }
    
    [JsonPropertyName("ipAddress")]
    public string IpAddress { get; set; }
    
    [JsonPropertyName("type")]
    public DocumentActivityType Type { get; set; }
}
