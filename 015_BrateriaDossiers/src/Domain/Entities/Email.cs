using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// The mail headers of a document that is an e-mail, used to build e-mail clusters. The
    /// thread index is kept in its base64 text form.
    /// </summary>
    [Table("Email", Schema = "Dossiers")]
    public class Email
    {
        public Guid Id { get; set; }
        public Guid DocumentId { get; set; }
        public int DossierId { get; set; }
        public string? MessageId { get; set; }
        public string? InReplyTo { get; set; }
        public string? Subject { get; set; }
        public string? From { get; set; }
        /// <summary>
        /// Recipients joined by "|".
        /// </summary>
        public string? To { get; set; }
        public string? CC { get; set; }
        public DateTime? TimeStamp { get; set; }
        public string? ThreadIndex { get; set; }
        public bool HasResponse { get; set; }
        public bool ThreadIndexComputedFromParent { get; set; }
        public bool ThreadIndexComputedFromScratch { get; set; }

        /// <summary>
        /// Not stored: the bytes of ThreadIndex, or null when there is none or it is not valid
        /// base64.
        /// </summary>
        [NotMapped]
        public byte[]? ThreadIndexDecoded
        {
            get
            {
                if (string.IsNullOrEmpty(ThreadIndex))
                {
                    return null;
                }

                var buffer = new byte[ThreadIndex.Length];
                return Convert.TryFromBase64String(ThreadIndex, buffer, out var written)
                    ? buffer[..written]
                    : null;
            }
        }
    }
}
