/*
 * Records an activity on one document in Dossiers.DocumentActivity, adding dossier and document
 * keys to the inherited Activity fields.
 */
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    [Table("DocumentActivity", Schema = "Dossiers")]
    public class DocumentActivity : Activity
    {
        public int DossierId { get; set; }
        public Guid DocumentId { get; set; }
    }
}
