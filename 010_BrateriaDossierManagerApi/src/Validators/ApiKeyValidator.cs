using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Brateria.DossierManager.Contracts.V1.Constants;
using Brateria.DossierManager.Security;

namespace Brateria.DossierManager.Api.Validators;

/// <summary>
/// Compares the X-API-key header of a request with the ApiKey secret.
/// </summary>
public class ApiKeyValidator(DossierManagerAuthenticationConfiguration authenticationConfiguration)
{
    public bool IsValid(HttpRequest request)
    {
        var apiKey = authenticationConfiguration.DossierManagerApiKey;
        var headerKey = request.Headers[DossierManagerHeaderConstants.ApiKey].ToString();

        // An unset key rejects every request instead of matching an empty header.
        if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(headerKey))
        {
            return false;
        }

        return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(apiKey), Encoding.UTF8.GetBytes(headerKey));
    }
}
