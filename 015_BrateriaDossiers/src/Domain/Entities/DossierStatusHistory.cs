/*
 * Records one status period of a dossier: the status key, a text snapshot of its value, who set
 * it, an optional comment, and a start time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities;

[Table("DossierStatusHistory", Schema = "Dossiers")]
public class DossierStatusHistory
{
    [Key] public Guid Id { get; set; }
    public required int DossierId { get; set; }
    public required Guid DossierStatusKey { get; set; }
    [StringLength(255)] public required string StatusValueSnapshot { get; set; }
    public required DateTime StartDateUtc { get; set; }
    /// <summary>
    /// When null, the period has no end recorded.
    /// </summary>
    public DateTime? EndDateUtc { get; set; }
    public required int CreatedByUserId { get; set; }
    public User CreatedByUser { get; set; } = null!;
    public string? Comment { get; set; }
}
