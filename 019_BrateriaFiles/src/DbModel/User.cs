using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Files.DbModel;

/// <summary>
/// A user of a tenant, known here by the external id of the users service.
/// </summary>
[Table("User", Schema = "Files")]
public class User
{
    public int Id { get; set; }
    public Guid ExternalId { get; set; }
    public int TenantId { get; set; }
    public Tenant Tenant { get; set; }
}
