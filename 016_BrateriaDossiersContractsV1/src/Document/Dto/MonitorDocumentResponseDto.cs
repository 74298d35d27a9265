/*
 * Describes one document row in a monitoring list: its ids and number, its name, three
 * DocumentState values, a process link and two optional tenant links, all as plain properties.
 */
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class MonitorDocumentResponseDto
{
    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }

    [JsonPropertyName("documentNumber")]
    public int DocumentNumber { get; set; }

    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [JsonPropertyName("documentName")]
    public string? DocumentName { get; set; }

    /// <summary>
    /// State is non-nullable, so it is always present; ProcessState and ErrorState reuse the
    /// DocumentState enum and stay null when absent.
    /// </summary>
    [JsonPropertyName("state")]
    public DocumentState State { get; set; }

    [JsonPropertyName("processState")]
    public DocumentState? ProcessState { get; set; }

    [JsonPropertyName("errorState")]
    public DocumentState? ErrorState { get; set; }

    [JsonPropertyName("systemNote")]
    public string? SystemNote { get; set; }

    /// <summary>
    /// Null when no process is linked to the document.
    /// </summary>
    [JsonPropertyName("processId")]
    public int? ProcessId { get; set; }

    [JsonPropertyName("isAttachment")]
    public bool IsAttachment { get; set; }

    [JsonPropertyName("originalFileExtension")]
    public string? OriginalFileExtension { get; set; }

    [JsonPropertyName("virtualTenantName")]
    public string? VirtualTenantName { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    /// <summary>
    /// The JSON name is "idpTenantName", with a lower-case p, while the C# name is IdPTenantName;
    /// the attribute decides which one appears on the wire.
    /// </summary>
    [JsonPropertyName("idpTenantName")]
    public string? IdPTenantName { get; set; }

    [JsonPropertyName("idpTenantId")]
    public Guid? IdPTenantId { get; set; }
}
