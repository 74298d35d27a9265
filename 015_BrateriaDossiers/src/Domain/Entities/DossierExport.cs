/*
 * Tracks one export request for a dossier in Dossiers.DossierExport. It records the status and the
 * times the export was requested, started, completed or failed. It also records which file kinds
 * and page features to include and where the result was written. Ordering uses a field name and a
 * direction flag. Output fields cover a download path, file name and size, and an optional split
 * into zip parts.
 */
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities;

[Table("DossierExport", Schema = "Dossiers")]
public class DossierExport
{
    [Key]
    public Guid Id { get; set; }
    public int DossierId { get; set; }
    public Dossier Dossier { get; set; }
    public int TenantId { get; set; }
    public Tenant Tenant { get; set; }
    public DossierExportStatus Status { get; set; }
    public DateTime RequestedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public DateTime? FailedAt { get; set; }
    public bool IncludeInventoryList { get; set; }
    public bool IncludeOriginalFiles { get; set; }
    public bool IncludeIntermediateFiles { get; set; }
    public bool IncludeAnonymizedFiles { get; set; }
    public bool IncludeAnnotation { get; set; }
    public bool IncludePageNumbers { get; set; }
    public bool IncludeFilename { get; set; }
    /// <summary>
    /// Selected documents and the column map are stored as JSON text.
    /// </summary>
    public string? SelectedDocumentsJson { get; set; }
    public string? OrderByFieldName { get; set; }
    public bool SortAscending { get; set; }
    public int AnnotationPosition { get; set; }
    public string? ColumnMapJson { get; set; }
    public bool FromWorkflow { get; set; }
    [StringLength(1024)]
    public string? DownloadPath { get; set; }
    [StringLength(255)]
    public string? FileName { get; set; }
    public long? FileSize { get; set; }
    public bool IsZipParts { get; set; }
    public int? PartCount { get; set; }
    public bool BlockZipParts { get; set; }
    /// <summary>
    /// Capped at 4000 characters, so a longer error text does not fit this column.
    /// </summary>
    [StringLength(4000)]
    public string? ErrorMessage { get; set; }
}
