/*
 * Describes one dossier as sent in JSON, with camelCase names fixed by JsonPropertyName. The first
 * nine properties are nullable but carry Required, so a DataAnnotations check fails when any of
 * them is null, while the remaining ones are optional. GetDossiersResult embeds a sequence of
 * these records, and AssignedUsers nests UserResponseDto entries.
 */
using System;
using System.Collections.Generic;
using Brateria.Dossiers.Contracts.V1.User.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record GetDossierResponseDto
{
    [Required]
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }

    [Required]
    [JsonPropertyName("dossierName")]
    public string? DossierName { get; set; }

    [Required]
    [JsonPropertyName("applicantName")]
    public string? ApplicantName { get; set; }

    [Required]
    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; set; }

    [Required]
    [JsonPropertyName("createdByUserId")]
    public int? CreatedByUserId { get; set; }

    [Required]
    [JsonPropertyName("createdAt")]
    public DateTime? CreatedAt { get; set; }

    [Required]
    [JsonPropertyName("createdByExternalId")]
    public Guid? CreatedByExternalId { get; set; }

    [Required]
    [JsonPropertyName("userStatusKey")]
    public Guid? UserStatusKey { get; set; }

    /// <summary>
    /// From here on no property has Required, so null or absent values pass validation.
    /// </summary>
    [JsonPropertyName("userStatusEndDate")]
    public DateOnly? UserStatusEndDate { get; set; }

    [JsonPropertyName("throughputStartedAtUtc")]
    public DateTime? ThroughputStartedAtUtc { get; set; }

    [JsonPropertyName("throughputStoppedAtUtc")]
    public DateTime? ThroughputStoppedAtUtc { get; set; }

    /// <summary>
    /// Seconds and days are carried as separate fields; nothing here derives one from the other.
    /// </summary>
    [JsonPropertyName("throughputTotalSeconds")]
    public long? ThroughputTotalSeconds { get; set; }

    [JsonPropertyName("throughputTotalDays")]
    public int? ThroughputTotalDays { get; set; }

    [JsonPropertyName("throughputComment")]
    public string? ThroughputComment { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }

    [JsonPropertyName("assignedUsers")]
    public IEnumerable<UserResponseDto>? AssignedUsers { get; set; }

    /// <summary>
    /// Non-nullable, so an absent JSON value leaves it false rather than null.
    /// </summary>
    [JsonPropertyName("externalExport")]
    public bool ExternalExport { get; set; }

    [JsonPropertyName("caseId")]
    public string? CaseId { get; set; }

    [JsonPropertyName("progressPercentage")]
    public double? ProgressPercentage { get; set; }

    [JsonPropertyName("deduplicate")]
    public bool? Deduplicate { get; set; }

    /// <summary>
    /// Non-nullable like ExternalExport; a missing value reads as 0.
    /// </summary>
    [JsonPropertyName("documentCount")]
    public int DocumentCount { get; set; }
}
