/*
 * Carries a date and a flat set of integer counters, one property per counter, with no logic of
 * its own. Serialization maps every property to the fixed name in its JsonPropertyName attribute,
 * so renaming a C# property leaves the wire format unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Metrics.Dto;

public class GetMetricResponseDto {
    /// <summary>
    /// DateOnly and int cannot be null, so Required never rejects these properties; a field missing
    /// from incoming JSON stays at its default, 0 or DateOnly.MinValue.
    /// </summary>
    [Required]
    [JsonPropertyName("date")]
    public DateOnly Date { get; set; }

    /// <summary>
    /// Nothing in this class computes Total from the per-state counts below or checks it against
    /// them.
    /// </summary>
    [Required]
    [JsonPropertyName("total")]
    public int Total { get; set; }

    [Required]
    [JsonPropertyName("totalInNew")]
    public int TotalInNew { get; set; }

    [Required]
    [JsonPropertyName("totalProcessing")]
    public int TotalProcessing { get; set; }

    [Required]
    [JsonPropertyName("totalValidationReady")]
    public int TotalValidationReady { get; set; }

    [Required]
    [JsonPropertyName("totalValidating")]
    public int TotalValidating { get; set; }

    [Required]
    [JsonPropertyName("totalSaved")]
    public int TotalSaved { get; set; }

    [Required]
    [JsonPropertyName("totalFinalizing")]
    public int TotalFinalizing { get; set; }

    [Required]
    [JsonPropertyName("totalAnonymized")]
    public int TotalAnonymized { get; set; }

    [Required]
    [JsonPropertyName("totalError")]
    public int TotalError { get; set; }

    [Required]
    [JsonPropertyName("totalFailure")]
    public int TotalFailure { get; set; }

    [Required]
    [JsonPropertyName("totalQueued")]
    public int TotalQueued { get; set; }

    [Required]
    [JsonPropertyName("totalSaving")]
    public int TotalSaving { get; set; }

    [Required]
    [JsonPropertyName("totalLocked")]
    public int TotalLocked { get; set; }

    [Required]
    [JsonPropertyName("totalRemoved")]
    public int TotalRemoved { get; set; }

    [Required]
    [JsonPropertyName("totalSubsets")]
    public int TotalSubsets { get; set; }

    /// <summary>
    /// The page and document counters are likewise independent; no relation between them, such as
    /// remaining plus removed, is enforced here.
    /// </summary>
    [Required]
    [JsonPropertyName("totalStartPages")]
    public int TotalStartPages { get; set; }

    [Required]
    [JsonPropertyName("totalRemovedPages")]
    public int TotalRemovedPages { get; set; }

    [Required]
    [JsonPropertyName("totalRemainingPages")]
    public int TotalRemainingPages { get; set; }

    [Required]
    [JsonPropertyName("totalOriginalDocuments")]
    public int TotalOriginalDocuments { get; set; }

    [Required]
    [JsonPropertyName("totalRemainingDocuments")]
    public int TotalRemainingDocuments { get; set; }

    [Required]
    [JsonPropertyName("totalDeduplicatedDocuments")]
    public int TotalDeduplicatedDocuments { get; set; }

    [Required]
    [JsonPropertyName("totalPermanentlyDeletedDocuments")]
    public int TotalPermanentlyDeletedDocuments { get; set; }

    /// <summary>
    /// A new counter needs its own property and JsonPropertyName; clients see the name string, not
    /// the C# identifier.
    /// </summary>
    [Required]
    [JsonPropertyName("totalInvolvedUsers")]
    public int TotalInvolvedUsers { get; set; }
}
