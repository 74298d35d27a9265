using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A user of a tenant, known here by the external id of the users service; dossiers are
    /// created by, or assigned to, users.
    /// </summary>
    [Table("User", Schema = "Dossiers")]
    public class User
    {
        public int Id { get; set; }
        public Guid ExternalId { get; set; }
        public int TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public ICollection<Dossier> CreatedDossiers { get; set; } = new List<Dossier>();
        public ICollection<Dossier> AssignedDossiers { get; set; } = new List<Dossier>();
        /// <summary>
        /// Not stored: the created and assigned dossiers of the user together, filled in by the
        /// repository for one page of results.
        /// </summary>
        [NotMapped]
        public List<Dossier> UnifiedDossiers { get; set; } = new();
    }
}
