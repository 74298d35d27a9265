using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// One stored file of a document, of one file type; the content itself is kept by the files
    /// service under this Id.
    /// </summary>
    [Table("File", Schema = "Dossiers")]
    public class File
    {
        public Guid Id { get; set; }
        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
        public FileType FileType { get; set; }
        public string Extension { get; set; }
        public DateTime? LastAccessedDate { get; set; }
        public bool IsCompressed { get; set; }
    }
}
