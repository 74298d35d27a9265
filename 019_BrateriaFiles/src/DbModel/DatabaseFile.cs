using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A case file whose content is stored in the database row itself.
/// </summary>
[Table("DatabaseFile", Schema = "Files")]
public class DatabaseFile
{
    public int Id { get; set; }
    public int TenantId { get; set; }
    public int DossierId { get; set; }
    public Guid FileExternalId { get; set; }
    public string ContentType { get; set; }
    public string Extension { get; set; }
    public byte[] FileContent { get; set; }
}
