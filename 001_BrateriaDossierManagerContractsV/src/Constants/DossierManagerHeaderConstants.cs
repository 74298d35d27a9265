/*
 * Holds the HTTP header name under which callers pass an API key.
 */
namespace Brateria.DossierManager.Contracts.V1.Constants;

public class DossierManagerHeaderConstants
{
    public const string ApiKey = "X-API-key";
}
