using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A named selection of documents within one dossier, with its own user status, comment and
    /// tags.
    /// </summary>
    [Table("Subset", Schema = "Dossiers")]
    public class Subset
    {
        public Guid Id { get; set; }
        public int TenantId { get; set; }
        public int DossierId { get; set; }
        [StringLength(255)]
        public string Name { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid UserStatusKey { get; set; }
        public string? Comment { get; set; }
        public string[]? Tags { get; set; }
        public List<Document> Documents { get; set; } = new();
    }
}
