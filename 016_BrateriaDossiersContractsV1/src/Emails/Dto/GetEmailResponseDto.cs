/*
 * Response shape for one e-mail, returned singly by GetEmailByDocumentIdQuery and as a list by
 * GetEmailsQuery. Here To and CC are lists of strings, where CreateEmailRequestDto sends each of
 * them as a single string.
 */
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Emails.Dto;

/// <summary>
/// An e-mail of a dossier with the state of its document; DocumentIdNumber is the document's number in the dossier.
/// </summary>
public record GetEmailResponseDto
{
    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }

    [JsonPropertyName("documentIdNumber")]
    public int DocumentIdNumber { get; set; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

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

    [JsonPropertyName("to")]
    public List<string>? To { get; set; }

    [JsonPropertyName("cC")]
    public List<string>? CC { get; set; }

    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("hasResponse")]
    public bool HasResponse { get; set; }

    [JsonPropertyName("hasChildren")]
    public bool HasChildren { get; set; }

    /// <summary>
    /// No converter is set here, so how the DocumentState enum is written to JSON depends on the
    /// serializer options in use.
    /// </summary>
    [JsonPropertyName("state")]
    public DocumentState State { get; set; }

    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; }

    /// <summary>
    /// The two removal flags are separate bools, and both default to false.
    /// </summary>
    [JsonPropertyName("isRemovedWithDeduplication")]
    public bool IsRemovedWithDeduplication { get; set; }

    /// <summary>
    /// Holds subset names, not subset ids, and may be null.
    /// </summary>
    [JsonPropertyName("subsetNames")]
    public string[]? SubsetNames { get; set; }
}
