using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A group of the users service, known here by its external id, with the dossiers assigned to
    /// it.
    /// </summary>
    [Table("Group", Schema = "Dossiers")]
    public class Group
    {
        public int Id { get; set; }
        public Guid ExternalId { get; set; }
        public ICollection<Dossier> AssignedDossiers { get; set; } = new List<Dossier>();
    }
}
