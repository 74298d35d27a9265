using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A (virtual) tenant, known here by its external id; dossiers and users belong to one tenant.
    /// </summary>
    [Table("Tenant", Schema = "Dossiers")]
    public class Tenant
    {
        public int Id { get; set; }
        public Guid ExternalId { get; set; }
    }
}
