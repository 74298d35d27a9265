/*
 * Tenant with an integer id and an external Guid id.
 */
namespace Brateria.Settings.Domain.Entities;

public class Tenant
{
    public required int Id { get; set; }

    public required System.Guid ExternalId { get; set; }
}
