using System.IdentityModel.Claims;
using Microsoft.AspNetCore.Http;
using Brateria.DossierManager.Portal.Core.Common;
using Serilog.Core;
using Serilog.Events;

namespace Brateria.DossierManager.Portal.Logging;

/// <summary>
/// Enrich the logging with properties needed for spanning of users/tenants etc. Implements
/// <see cref="ILogEventEnricher"/> for Serilog.
/// </summary>
public class LogEnricher : ILogEventEnricher
{
    /// <summary>
    /// Private instance of <see cref="IHttpContextAccessor"/>.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogEnricher"/> class.
    /// </summary>
    public LogEnricher(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// ILogEventEnricher member to intercept log events adding additional properties.
    /// </summary> 
    /// <param name="logEvent"><see cref="LogEvent"/></param>
    /// <param name="propertyFactory"><see cref="ILogEventPropertyFactory"/></param>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {

        // HttpContext is null when logging happens outside a web request.
        var context = _httpContextAccessor.HttpContext;

        var userUniqueIdentifier = HttpContextHelpers.GetClaimValue(context!,"UserUniqueIdentifier");

        var virtualTenantId = HttpContextHelpers.GetClaimValue(context!, "VirtualTenantId");


        var name = HttpContextHelpers.GetClaimValue(context!, ClaimTypes.Name);

        // Only the user identifier decides whether anything is added; without it the entry gets no
        // user, tenant or name properties at all.
        if (!string.IsNullOrEmpty(userUniqueIdentifier))
        {
            var userId = propertyFactory.CreateProperty(
                "UserId",
                userUniqueIdentifier);

            // Tenant and name are added even when their claims are missing, so these properties
            // may hold null or empty values.
            var virId = propertyFactory.CreateProperty(
                "VirtualTenantId",
                virtualTenantId);

            var userName = propertyFactory.CreateProperty(
                "UserName",
                name);

            // AddPropertyIfAbsent keeps any value already on the event, so a property set
            // explicitly at the log call is never overwritten here.
            logEvent.AddPropertyIfAbsent(userId);
            logEvent.AddPropertyIfAbsent(virId);
            logEvent.AddPropertyIfAbsent(userName);
        }
    }
}
