using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A (virtual) tenant, known here by its external id; files and users belong to one tenant.
/// </summary>
[Table("Tenant", Schema = "Files")]
public class Tenant
{
    public int Id { get; set; }
    public Guid ExternalId { get; set; }
}
