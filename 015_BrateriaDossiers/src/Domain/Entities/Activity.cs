using Brateria.Dossiers.Domain.Enums;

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
        public DateTime TimeStamp { get; set; }
        public string UserName { get; set; }
        public string? IpAddress { get; set; }
        public DocumentActivityType Type { get; set; }
        public int? PayloadVersion { get; set; }
        public string? PayloadType { get; set; }
        public string? PayloadJson { get; set; }
    }
}
