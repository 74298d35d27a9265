using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

/// <summary>
/// Contains the DTO used for updating the tags belonging to a Process.
/// </summary>
public record UpdateProcessTagsDto
{   
    /// <summary>
    /// Gets or sets the ID of the Process
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets a free-text description of the custom tags in the Process.
    /// </summary>
    [JsonPropertyName("processTagDescription")]
    public string? ProcessTagDescription { get; set; }

    /// <summary>
    /// Gets or sets the first custom tag for the process.
    /// </summary>

    [JsonPropertyName("processTag1")]
    public string? ProcessTag1 { get; set; }

    /// <summary>
    /// Gets or sets the second custom tag for the process.
    /// </summary>
    [JsonPropertyName("processTag2")]
    public string? ProcessTag2 { get; set; }

    /// <summary>
    /// Gets or sets the third custom tag for the process.
    /// </summary>
    [JsonPropertyName("processTag3")]
    public string? ProcessTag3 { get; set; }

    /// <summary>
    /// Gets or sets the fourth custom tag for the process.
    /// </summary>
    [JsonPropertyName("processTag4")]
    public string? ProcessTag4 { get; set; }

    /// <summary> 
    /// Gets or sets the fifth custom tag for the process.
    /// </summary> 
    [JsonPropertyName("processTag5")]
    public string? ProcessTag5 { get; set; }
}
