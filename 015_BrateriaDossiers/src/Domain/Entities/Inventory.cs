using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// The inventory list configuration of one dossier: the ordered columns of its inventory list.
    /// </summary>
    [Table("InventoryListConfig", Schema = "Dossiers")]
    public class Inventory
    {
        public Guid ConfigId { get; set; }
        public int DossierId { get; set; }
        public List<InventoryListConfigItem> Items { get; set; } = new();
    }
}
