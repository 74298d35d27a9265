/*
 * Holds the base URL that is bound from the DossierManagerSettings configuration section.
 */
namespace Brateria.DossierManager.Configuration;
public sealed class DossierManagerSettings
{
    public required string BaseUrl { get; set; }
}
