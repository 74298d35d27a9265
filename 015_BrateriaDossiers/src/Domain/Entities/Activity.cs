using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// Base for activity log entries; it carries no table attribute, so subclasses such as
    /// DocumentActivity supply the mapping. The payload is optional and typed by version and type
    /// name.
    /// </summary>
    public class Activity
    {
        public Guid Id { get; set; }
        // Written as Western European wall-clock time (as SQL Server's datetime2 held it), so the
        // column carries no time zone.
        [Column(TypeName = "timestamp without time zone")]
        public DateTime TimeStamp { get; set; }
        public string UserName { get; set; }
        public string? IpAddress { get; set; }
        public DocumentActivityType Type { get; set; }
        public int? PayloadVersion { get; set; }
        public string? PayloadType { get; set; }
        public string? PayloadJson { get; set; }
    }
}
