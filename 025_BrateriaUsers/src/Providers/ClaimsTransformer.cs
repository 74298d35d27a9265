/*
 * Adds role and tenant claims to an authenticated principal, using the identity-provider user
 * record stored for that principal. TransformAsync loads the record through GetIdpUserAsync and
 * caches it in a field. GetIdpUserAsync first checks the principal and its tenant id and object id
 * claims, then queries the user repository. The global admin and identity-provider tenant admin
 * flags become role claims directly. For a user that has a current tenant user, each tenant role
 * is granted when the user holds it or when any tenant group matching the principal's Groups
 * claims holds it, and the resulting roles are then logged at debug level.
 */
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authentication;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.Providers;

[ScopedLifetime]
internal sealed class ClaimsTransformer : IClaimsTransformation
{
    private readonly IUserRepository _userRepository;
    private readonly IGroupRepository _groupRepository;
    private readonly ILogger<ClaimsTransformer> _logger;
    private readonly ICorrelationIdProvider _correlationIdProvider;
    /// <summary>
    /// Holds the looked-up record between calls on this scoped instance and is null until the first
    /// TransformAsync.
    /// </summary>
    private IdPUser? _userLoginAccount;
    
    public ClaimsTransformer(IUserRepository userRepository, IGroupRepository groupRepository, ILogger<ClaimsTransformer> logger, ICorrelationIdProvider correlationIdProvider)
    {
        _userRepository = userRepository;
        _groupRepository = groupRepository;
        _logger = logger;
        _correlationIdProvider = correlationIdProvider;
    }
    
    public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // The lookup runs only while the field is null. GetIdpUserAsync throws for an
        // unauthenticated principal or for missing tenant or object id claims, so such principals
        // never reach the role logic below.
        _userLoginAccount ??= await GetIdpUserAsync(principal);
        
        // Claims are added in place to the principal's primary identity, and the same principal
        // object is returned.
        if (principal.Identity is ClaimsIdentity claimsIdentity)
        {
            // Add global admin claim if user is a global admin
            if (_userLoginAccount is { IsGlobalAdmin: true })
            {
                claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsGlobalAdmin"));
            }
            if (_userLoginAccount is { IsIdpTenantAdmin: true })
            {
                claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsIdpTenantAdmin"));
            }
            
            // If the user is a tenant user
            if (_userLoginAccount?.CurrentUser != null)
            {
                // Add necessary user claims
                claimsIdentity.AddClaim(new Claim("UserExternalId", _userLoginAccount.CurrentUser.Id.ToString()));
                // These two claims exist only for tenant users, so LogClaimsTransformation reports
                // Unknown as the user id when UserExternalId is absent.
                claimsIdentity.AddClaim(new Claim("VirtualTenantId", _userLoginAccount.CurrentUser.VirtualTenantId.ToString()));

                // The flags start from the user's own settings, and the group lookups below can
                // only turn a false flag true, never clear one.
                var isTenantAdministrator = _userLoginAccount.CurrentUser.IsTenantAdministrator;
                var isTenantCoordinator = _userLoginAccount.CurrentUser.IsTenantCoordinator;
                var isTenantHandler = _userLoginAccount.CurrentUser.IsTenantHandler;
                var isReadOnly = _userLoginAccount.CurrentUser.IsReadOnly;
                
                // If the user lacks any role, look up the missing roles in the user's groups
                if (!isTenantAdministrator || !isTenantCoordinator || !isTenantHandler || !isReadOnly)
                {
                    // If the user has Idp claims about groups
                    if (principal.HasClaim(x => x.Type == "Groups"))
                    {
                        // Extract group names.
                        var groups = principal.Claims
                            .Where(c => c.Type == "Groups")
                            .Select(c => c.Value)
                            .ToList();

                        // Each Groups claim costs one repository call, which looks the group up by
                        // name within the user's virtual tenant. The loop runs only when at least
                        // one of the four flags is still false. Example: a user with only
                        // IsReadOnly, whose groups are A (flagged administrator) and B (not
                        // found), ends with IsTenantAdministrator and IsReadOnly.
                        foreach (var group in groups)
                        {
                            // Find group from db by current tenant and group name
                            var tenantGroup = await _groupRepository.GetGroupByVirtualTenant(group, _userLoginAccount.CurrentUser.VirtualTenantId);
                            // A group name with no record in this virtual tenant contributes
                            // nothing.
                            if (tenantGroup != null)
                            {
                                if (!isTenantAdministrator && tenantGroup.IsTenantAdministrator)
                                {
                                    isTenantAdministrator = true;
                                }
                                
                                if (!isTenantCoordinator && tenantGroup.IsTenantCoordinator)
                                {
                                    isTenantCoordinator = true;
                                }
                                
                                if (!isTenantHandler && tenantGroup.IsTenantHandler)
                                {
                                    isTenantHandler = true;
                                }
                                
                                if (!isReadOnly && tenantGroup.IsReadOnly)
                                {
                                    isReadOnly = true;
                                }
                            }
                        }   
                    }
                }

                // Add role claims
                if (isTenantAdministrator)
                {
                    // Each true flag becomes exactly one role claim whose value names the role.
                    claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsTenantAdministrator"));
                }
                if (isTenantCoordinator)
                {
                    claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsTenantCoordinator"));
                }
                if (isTenantHandler)
                {
                    claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsTenantHandler"));
                }
                if (isReadOnly)
                {
                    claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, "IsReadOnly"));
                } 
            }

            // This also runs for principals without a current tenant user, such as a global admin
            // only.
            LogClaimsTransformation(principal);
        }
        return principal;
    }

    /// <summary>
    /// Roles are read from every identity of the principal, not only the one changed above, and
    /// nothing is written when there are none.
    /// </summary>
    private void LogClaimsTransformation(ClaimsPrincipal principal)
    {
        var correlationId = _correlationIdProvider.GetOrCreateCorrelationId();
        var userId = principal.FindFirst("UserExternalId")?.Value ?? "Unknown";
        var roles = principal.Claims
            .Where(c => c.Type == ClaimTypes.Role)
            .Select(c => c.Value)
            .ToList();

        if (roles.Count > 0)
        {
            _logger.LogDebug(
                "Authentication roles assigned for user {UserId}: {Roles}, CorrelationId: {CorrelationId}",
                userId,
                string.Join(", ", roles),
                correlationId);
        }
    }
    
    private async Task<IdPUser> GetIdpUserAsync(ClaimsPrincipal principal)
    {
        // The checks run in a fixed order: authentication, then identity type, then the two id
        // claims. Each failure logs a warning and throws.
        if (principal.Identity == null || !principal.Identity.IsAuthenticated)
        {
            _logger.LogWarning("Claims transformation failed: Principal not authenticated");
            throw new UnauthorizedAccessException("Error you cannot access this function unauthorized");
        }
        
        if (principal.Identity is not ClaimsIdentity claimsIdentity)
        {
            _logger.LogWarning("Claims transformation failed: ClaimsIdentity is null");
            throw new RequiredPropertyIsNullException(nameof(claimsIdentity));
        }
        
        // Both claims must be present and non-blank. The object id is passed on as a string, while
        // the tenant id is parsed as a Guid.
        var tenantIdClaim = claimsIdentity.FindFirst("IdentityProviderTenantId");
        var objectIdClaim = claimsIdentity.FindFirst("UserUniqueIdentifier");
        if (string.IsNullOrWhiteSpace(tenantIdClaim?.Value) || string.IsNullOrWhiteSpace(objectIdClaim?.Value))
        {
            _logger.LogWarning(
                "Claims transformation failed for user {UserId}: Missing TenantId or ObjectId",
                objectIdClaim?.Value ?? "Unknown");
            throw new InvalidDataException("No TenantId or ObjectId present");
        }
        
        _logger.LogDebug(
            "Claims transformation successful for user {UserId}, TenantId: {TenantId}",
            objectIdClaim.Value,
            tenantIdClaim.Value);
        
        // new Guid throws FormatException when the tenant id claim is not a valid GUID string.
        return await _userRepository.GetIdPUserAndCurrentUserAsync(new Guid(tenantIdClaim.Value), objectIdClaim.Value);
    }
}
