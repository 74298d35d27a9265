using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A system file of a tenant stored on disk.
/// </summary>
[Table("DiskSystemFile", Schema = "Files")]
public class DiskSystemFile
{
    public Guid Id { get; set; }
    public Guid ExternalId { get; set; }
    public int TenantId { get; set; }
    public string ContentType { get; set; }
    public string Extension { get; set; }
    public string FullName { get; set; }
}
