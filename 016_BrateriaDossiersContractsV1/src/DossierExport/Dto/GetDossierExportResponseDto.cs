/*
 * Status snapshot of one dossier export as sent over JSON. It carries its id, dossier, status and
 * request time, with optional stage timestamps, file details and errors.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

public record GetDossierExportResponseDto
{
    [Required]
    [JsonPropertyName("exportId")]
    public required Guid ExportId { get; init; }

    [Required]
    [JsonPropertyName("dossierId")]
    public required int DossierId { get; init; }

    [Required]
    [JsonPropertyName("status")]
    public required DossierExportStatus Status { get; init; }

    [Required]
    [JsonPropertyName("requestedAt")]
    public required DateTime RequestedAt { get; init; }

    /// <summary>
    /// The optional timestamps are nullable and may be left out of JSON, unlike RequestedAt, which
    /// is required.
    /// </summary>
    [JsonPropertyName("startedAt")]
    public DateTime? StartedAt { get; init; }

    [JsonPropertyName("completedAt")]
    public DateTime? CompletedAt { get; init; }

    [JsonPropertyName("failedAt")]
    public DateTime? FailedAt { get; init; }

    [JsonPropertyName("downloadPath")]
    public string? DownloadPath { get; init; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; init; }

    [JsonPropertyName("fileSize")]
    public long? FileSize { get; init; }

    /// <summary>
    /// Neither required nor nullable, so it reads as false whenever the JSON leaves it out.
    /// </summary>
    [JsonPropertyName("isZipParts")]
    public bool IsZipParts { get; init; }

    [JsonPropertyName("partCount")]
    public int? PartCount { get; init; }

    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Sits beside the single ErrorMessage; either one, or both, may be null.
    /// </summary>
    [JsonPropertyName("errorMessages")]
    public IReadOnlyCollection<string>? ErrorMessages { get; init; }
}
