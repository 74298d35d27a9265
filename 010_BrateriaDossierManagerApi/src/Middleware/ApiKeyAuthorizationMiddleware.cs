using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Brateria.DossierManager.Api.Validators;

namespace Brateria.DossierManager.Api.Middleware;

/// <summary>
/// Filter behind [AuthorizeApiKey]: the action runs only when the request carries the API key.
/// </summary>
public class ApiKeyAuthorizationMiddleware(ApiKeyValidator apiKeyValidator) : IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (!apiKeyValidator.IsValid(context.HttpContext.Request))
        {
            context.Result = new UnauthorizedResult();
        }
    }
}
