/*
 * Maps one dossier row in the Dossiers.DossierStats table. The row carries its tenant and creator,
 * optional removal data, a count and a progress percentage, along with the stats of the documents
 * that belong to it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities;

[Table("DossierStats", Schema = "Dossiers")]
public class DossierStats
{
    public required int DossierId { get; set; }
    public required int TenantId { get; set; }
    /// <summary>
    /// The null! initializer only silences nullable warnings, so the property stays null until
    /// something assigns it.
    /// </summary>
    public Tenant Tenant { get; set; } = null!;
    [StringLength(255)] public required string Name { get; set; }
    [StringLength(255)] public required string ApplicantName { get; set; }
    public DateOnly? Deadline { get; set; }
    public DateTime? CreatedAtUtc { get; set; }
    public required int CreatedByUserId { get; set; }
    public User CreatedByUser { get; set; } = null!;
    public int? RemovedByUserId { get; set; }
    public User? RemovedByUser { get; set; }
    public DateTime? RemovedAtUtc { get; set; }
    [StringLength(255)] public string? CaseId { get; set; }
    public int Count { get; set; }
    public double ProgressPercentage { get; set; }

    /// <summary>
    /// This is get-only and starts as an empty list on each instance, so documents are added to it
    /// rather than replacing it.
    /// </summary>
    public ICollection<DocumentStats> Documents { get; } = new List<DocumentStats>();
}
