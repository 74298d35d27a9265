using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// One entry of the functional log of a dossier, composed from the log events.
    /// </summary>
    [Table("Log", Schema = "Dossiers")]
    public class Log
    {
        public Guid Id { get; set; }
        public int DossierId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }

        public static Log Create(int dossierId, DateTime timeStamp, string message) => new()
        {
            Id = Guid.NewGuid(),
            DossierId = dossierId,
            TimeStamp = timeStamp,
            Message = message
        };
    }
}
