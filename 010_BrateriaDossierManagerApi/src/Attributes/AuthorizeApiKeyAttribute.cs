/*
 * Marks an action method so ASP.NET Core resolves ApiKeyAuthorizationMiddleware from dependency
 * injection and runs it as that action's filter.
 */
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Api.Middleware;


namespace Brateria.DossierManager.Api.Attributes;

[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public class AuthorizeApiKeyAttribute : ServiceFilterAttribute
{
    public AuthorizeApiKeyAttribute() : base(typeof(ApiKeyAuthorizationMiddleware))
    {
    }
}
