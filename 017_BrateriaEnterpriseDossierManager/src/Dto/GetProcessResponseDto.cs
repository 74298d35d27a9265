using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

/// <summary>
/// Represents the response returned when retrieving process information.
/// </summary>
public record GetProcessResponseDto
{
    /// <summary>
    /// Gets or sets the process identifier.
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the process was created.
    /// </summary>
    [JsonPropertyName("createdDateTime")]
    public DateTime? CreatedDateTime { get; set; }

    /// <summary>
    /// Gets or sets the name of the activity associated with the process.
    /// </summary>
    [JsonPropertyName("activityName")]
    public string? ActivityName { get; set; }

    /// <summary>
    /// Gets or sets the user associated with the process.
    /// </summary>
    [JsonPropertyName("user")]
    public string? User { get; set; }

    /// <summary>
    /// Gets or sets an optional note or comment related to the process.
    /// </summary>
    [JsonPropertyName("note")]
    [StringLength(100)]    
    public string? Note { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the project associated with the process.
    /// </summary>
    [JsonPropertyName("projectId")]
    [Required]
    public int? ProjectId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the account associated with the process.
    /// </summary>
    [JsonPropertyName("accountId")]
    [Required]
    public int? AccountId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the flow associated with the process.
    /// </summary>
    [JsonPropertyName("flowId")]
    public int? FlowId { get; set; }

    /// <summary>
    /// Gets or sets the first custom tag for the process.
    /// </summary>
    [JsonPropertyName("tag1")]
    [StringLength(100)]    
    public string? Tag1 { get; set; }

    /// <summary>
    /// Gets or sets the second custom tag for the process.
    /// </summary>
    [JsonPropertyName("tag2")]
    [StringLength(100)]    
    public string? Tag2 { get; set; }

    /// <summary>
    /// Gets or sets the third custom tag for the process.
    /// </summary>
    [JsonPropertyName("tag3")]
    [StringLength(100)]    
    public string? Tag3 { get; set; }

    /// <summary>
    /// Gets or sets the fourth custom tag for the process.
    /// </summary>
    [JsonPropertyName("tag4")]
    [StringLength(100)]    
    public string? Tag4 { get; set; }

    /// <summary>
    /// Gets or sets the fifth custom tag for the process.
    /// </summary>
    [JsonPropertyName("tag5")]
    [StringLength(100)]    
    public string? Tag5 { get; set; }

    /// <summary>
    /// Gets or sets a description of the tags associated with the process.
    /// </summary>
    [JsonPropertyName("tagDescription")]
    [StringLength(200)]    
    public string? TagDescription { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the result of the process can be downloaded.
    /// </summary>
    [JsonPropertyName("canDownloadResult")]
    public bool CanDownloadResult { get; set; }

    /// <summary>
    /// Gets or sets the number of documents of the process.
    /// </summary>
    [JsonPropertyName("documentCount")]
    public int? DocumentCount { get; set; }

    /// <summary>
    /// Gets or sets the number of documents of the process that are in error.
    /// </summary>
    [JsonPropertyName("documentCountError")]
    public int? DocumentCountError { get; set; }

    /// <summary>
    /// Gets or sets the priority of the process.
    /// </summary>
    [JsonPropertyName("priority")]
    public int? Priority { get; set; }

    /// <summary>
    /// Gets or sets the version of the process.
    /// </summary>
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    /// <summary>
    /// Gets or sets the callback URL of the process.
    /// </summary>
    [JsonPropertyName("callbackurl")]
    public Uri? CallbackUrl { get; set; }

    /// <summary>
    /// Gets or sets the access label of the process. It is written to JSON as the all-lowercase
    /// "accesslabel", like "callbackurl", not in camelCase like the other fields, so renaming it
    /// changes the JSON contract. It has no [Required] or [StringLength], so validation accepts it
    /// missing, null or of any length. Note and the tags, by contrast, are capped at 100 characters
    /// and TagDescription at 200.
    /// </summary>
    [JsonPropertyName("accesslabel")]
    public string? AccessLabel { get; set; }
}
