using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A system file of a tenant whose content is stored in the database row itself; the database-stored
/// counterpart of <see cref="DiskSystemFile"/>.
/// </summary>
[Table("DatabaseSystemFile", Schema = "Files")]
public class DatabaseSystemFile
{
    public Guid Id { get; set; }
    public Guid ExternalId { get; set; }
    public int TenantId { get; set; }
    public string ContentType { get; set; }
    public string Extension { get; set; }
    public byte[] FileContent { get; set; }
}
