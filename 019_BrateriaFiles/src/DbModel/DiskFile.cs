using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A case file stored on disk; FullName is the path of its content.
/// </summary>
[Table("DiskFile", Schema = "Files")]
public class DiskFile
{
    public int Id { get; set; }
    public int TenantId { get; set; }
    public int DossierId { get; set; }
    public Guid FileExternalId { get; set; }
    public string ContentType { get; set; }
    public string Extension { get; set; }
    public string FullName { get; set; }
}
