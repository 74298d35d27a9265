using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// How the file names of a dossier's export are built: which parts, joined by which separator,
    /// with an optional prefix, suffix and template mapping (JSON).
    /// </summary>
    [Table("ExportFileNameSetting", Schema = "Dossiers")]
    public class ExportFileNameSetting
    {
        public Guid Id { get; set; }
        public int DossierId { get; set; }
        public Dossier Dossier { get; set; }
        public FileNameSeparator Separator { get; set; }
        public FileNameParts PartsMapping { get; set; }
        public string? Prefix { get; set; }
        public string? Suffix { get; set; }
        public string? TemplateMappingJson { get; set; }
    }
}
