using Brateria.Core.Abstractions;
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// A notification waiting to be sent for a dossier: to the listed users, or to the members of
    /// a group. It is checked at most once a day.
    /// </summary>
    [Table("PendingNotification", Schema = "Dossiers")]
    public class PendingNotification : IPendingNotification
    {
        public Guid Id { get; set; }
        public NotificationType Type { get; set; }
        public DateTime Created { get; set; }
        public DateOnly? LastChecked { get; set; }
        public int? DossierId { get; set; }
        public Guid TenantId { get; set; }
        public Guid? GroupId { get; set; }
        public List<Guid>? UserIds { get; set; }
    }
}
