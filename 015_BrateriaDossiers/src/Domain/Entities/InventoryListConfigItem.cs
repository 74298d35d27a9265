using Brateria.Dossiers.Contracts.V1.Inventory.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// One column of an inventory list configuration: the document field shown, its header and its
    /// position.
    /// </summary>
    [Table("InventoryListConfigItem", Schema = "Dossiers")]
    public class InventoryListConfigItem
    {
        public Guid ConfigItemId { get; set; }
        public Guid ConfigId { get; set; }
        public Inventory Config { get; set; }
        public InventoryListField FieldKey { get; set; }
        public string HeaderName { get; set; }
        public int SortOrder { get; set; }
    }
}
