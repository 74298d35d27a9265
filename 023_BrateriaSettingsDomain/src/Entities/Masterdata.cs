/*
 * Shared shape of tenant-owned tag and status rows: ids, tenant, value and two flags.
 */
namespace Brateria.Settings.Domain.Entities;

public abstract class Masterdata
{
    public System.Guid Id { get; set; }

    public required int TenantId { get; set; }

    public Tenant? Tenant { get; set; }

    public bool IsSystem { get; set; }

    public bool IsActive { get; set; }

    public required System.Guid Key { get; set; }

    /// <summary>
    /// The attribute only describes the limit; nothing here enforces it.
    /// </summary>
    [System.ComponentModel.DataAnnotations.StringLength(255)]
    public required string Value { get; set; }
}
