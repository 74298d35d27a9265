/*
 * Authenticates a request in two stages. It first compares the X-API-key header with the
 * configured "ApiKey" value in constant time. It then builds a user-claims lookup request from
 * exactly one input source: form fields, a JSON body or the query string. The lookup is sent
 * through MediatR's ISender, and the returned claims become an "ExternalSystem" principal and
 * ticket. A bad key, no usable source, more than one usable source, or an exception from the
 * lookup each produce AuthenticateResult.Fail instead of throwing.
 */
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Serilog;

namespace Brateria.DossierManager.Api.Authentication;

public class ExternalSystemAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    /// <summary>
    /// These names are matched case-insensitively. In JSON a property name must equal the key,
    /// while form and query keys only need to contain it, so a query key "x_EXTSYS_username" also
    /// matches.
    /// </summary>
    private const string UsernameKey = "EXTSYS_username";
    private const string IdPTenantIdKey = "EXTSYS_idPTenantId";
    private const string VirtualTenantIdKey = "EXTSYS_virtualTenantId";
    private const string GroupsKey = "EXTSYS_groups";
    private readonly IConfiguration _configuration;
    private readonly ISender _sender;

    /// <summary>
    /// Matches the older base constructor that still takes an ISystemClock. It stores the same two
    /// dependencies as the constructor below.
    /// </summary>
    [Obsolete("ISystemClock is obsolete, marked constructor as obsolete")]
    public ExternalSystemAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        ISystemClock clock,
        ISender sender,
        IConfiguration configuration) : base(options, logger, encoder, clock)
    {
        _sender = sender;
        _configuration = configuration;
    }

    public ExternalSystemAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        ISender sender,
        IConfiguration configuration) : base(options, logger, encoder)
    {
        _sender = sender;
        _configuration = configuration;
    }


    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // The key is checked before any body or query parsing, so requests with a wrong or missing
        // key never reach the parsers or the lookup.
        if (!IsValidApiKey(Request.HttpContext, _configuration))
        {
            return AuthenticateResult.Fail(new AuthenticationException("Failed to validate API Key"));
        }

        // The three flags are independent. A JSON POST carrying any query parameter, even an
        // unrelated "?x=1", sets both isJsonRequest and isQueryRequest.
        var isFormRequest = Request.HttpContext.Request.HasFormContentType;
        var isJsonRequest = Request.HttpContext.Request.ContentType?.Contains("application/json", StringComparison.OrdinalIgnoreCase) ?? false;
        var isQueryRequest = Request.HttpContext.Request.Query.Count > 0;
        
        // Parse data from all possible sources
        GetUserClaimsByUsernameAndIdPTenantIdRequestDto? formDto = null;
        GetUserClaimsByUsernameAndIdPTenantIdRequestDto? bodyDto = null;
        GetUserClaimsByUsernameAndIdPTenantIdRequestDto? queryDto = null;
        
        // Counts sources that produced a DTO, not sources that are present. In the "?x=1" JSON
        // case the query mapper returns null, so the count stays 1 and the JSON body is used.
        int filledCount = 0;
        
        if (isFormRequest)
        {
            var form = await Request.HttpContext.Request.ReadFormAsync();
            formDto = MapToDtoFromForm(form);
            if (formDto != null) filledCount++;
        }

        if (isJsonRequest)
        {
            var jsonDoc = await ParseRequestBodyAsync(Request.HttpContext);
            bodyDto = MapToDto(jsonDoc);
            if (bodyDto != null) filledCount++;
        }

        if (isQueryRequest)
        {
            queryDto = MapToDtoFromQuery(Request.HttpContext.Request.Query);
            if (queryDto != null) filledCount++;
        }
        
        // A request whose form and query both supply username and tenant id gives a count of 2 and
        // is rejected rather than silently choosing one.
        if (filledCount > 1)
        {
            Log.Warning("Multiple request types detected: Form({IsFormRequest}), JSON({IsJsonRequest}), Query({IsQueryRequest})",
                    isFormRequest, isJsonRequest, isQueryRequest);
                    return AuthenticateResult.Fail(new AuthenticationException("Failed to get user from request or the parsing of the user failed. Ensure only one input type is used."));
        }
        
        // At this point no more than one DTO is non-null, so the coalescing just picks whichever
        // source succeeded.
        var request = formDto ?? bodyDto ?? queryDto;

        
        if (request == null || filledCount == 0)
        {
            return AuthenticateResult.Fail(new AuthenticationException("Failed to get user from request or the parsing of the user failed."));
        }

        var query = new GetUserClaimsByUsernameAndIdPTenantIdQuery
        {
            User = request
        };

        GetUserClaimsByUsernameAndIdPTenantIdResponseDto response;
        try
        {
            // Any exception from the lookup handler, such as an unknown user, becomes a failed
            // result; it is logged only at Debug level.
            response = await _sender.Send(query);
        }
        catch (Exception e)
        {
            Log.Debug("An exception occurred while trying to authenticate a user via ExternalSystemAuthentication, {Exception}.", e);
            return AuthenticateResult.Fail(
                new AuthenticationException($"An exception occurred while trying to authenticate a user via ExternalSystemAuthentication", e));
        }

        // Giving the identity a non-empty authentication type makes ClaimsIdentity.IsAuthenticated
        // true for the resulting principal.
        var identity = new ClaimsIdentity(response.Claims, "ExternalSystem");
        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, "ExternalSystem");

        return AuthenticateResult.Success(ticket);
    }
    
    /// <summary>
    /// Walks the whole JSON tree depth-first with an explicit stack, so the keys are found at any
    /// nesting level. A later match overwrites an earlier one. For
    /// {"EXTSYS_idPTenantId":"A","x":{"EXTSYS_idPTenantId":"B"}}, the root loop sets A, then
    /// popping x sets B, so B wins.
    /// </summary>
    private static GetUserClaimsByUsernameAndIdPTenantIdRequestDto? MapToDto(JsonElement requestBody)
    {
        var response = new GetUserClaimsByUsernameAndIdPTenantIdRequestDto();
        var stack = new Stack<(JsonElement element, string path)>();
        
        // Start with the root element
        stack.Push((requestBody, ""));
        
        while (stack.Count > 0)
        {
            var (element, path) = stack.Pop();
            
            // If it's an object, look for specific keys
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    var currentPath = string.IsNullOrEmpty(path) ? property.Name : $"{path}.{property.Name}";
                    
                    if (property.Name.Equals(UsernameKey, StringComparison.OrdinalIgnoreCase))
                    {
                        response.EXTSYS_Username = property.Value.GetString();
                    }
                    
                    if (property.Name.Equals(VirtualTenantIdKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // A non-string or unparseable value gives null, so the virtual tenant id
                        // stays optional.
                        response.EXTSYS_VirtualTenantId = property.Value.ValueKind == JsonValueKind.String && 
                            Guid.TryParse(property.Value.GetString(), out var virtualTenantId) 
                            ? virtualTenantId 
                            : null;
                    }
                    
                    if (property.Name.Equals(IdPTenantIdKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // A non-string or unparseable tenant id becomes Guid.Empty, which the
                        // final check treats as "not found".
                        response.EXTSYS_IdPTenantId = property.Value.ValueKind == JsonValueKind.String && 
                            Guid.TryParse(property.Value.GetString(), out var tenantId) 
                            ? tenantId 
                            : Guid.Empty;
                    }
                    
                    if (property.Name.Equals(GroupsKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // A groups value that is not an array is ignored, and non-string items are
                        // skipped, so ["a",1,"b"] yields ["a","b"].
                        if (property.Value.ValueKind == JsonValueKind.Array)
                        {
                            var groups = new List<string>();
                            foreach (var group in property.Value.EnumerateArray())
                            {
                                if (group.ValueKind == JsonValueKind.String)
                                    groups.Add(group.GetString()!);
                            }
                            response.EXTSYS_Groups = groups;
                        }
                    }
                    
                    // Push this property onto the stack for depth-first traversal
                    stack.Push((property.Value, currentPath));
                }
            }
            
            // If it's an array, push each element onto the stack
            else if (element.ValueKind == JsonValueKind.Array)
            {
                // Array elements are pushed so that objects inside arrays are searched too.
                var index = 0;
                foreach (var arrayElement in element.EnumerateArray())
                {
                    var elementPath = $"{path}[{index}]";
                    stack.Push((arrayElement, elementPath));
                    index++;
                }
            }
        }

        // Only the tenant id decides success; a body with a tenant id but no username still
        // returns a DTO with a null username.
        return response.EXTSYS_IdPTenantId != Guid.Empty ? response : null;
    }

    /// <summary>
    /// Returns false when either the configured key or the header is empty, so an unset "ApiKey"
    /// setting never authenticates anyone.
    /// </summary>
    private static bool IsValidApiKey(HttpContext context, IConfiguration configuration)
    {
        var apiKey = configuration.GetValue<string>("ApiKey");
        // A missing header yields an empty StringValues, whose ToString is "", which the check
        // below rejects.
        var headerKey = context.Request.Headers["X-API-key"].ToString();

        if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(headerKey))
        {
            return false;
        }

        // FixedTimeEquals returns false for inputs of different lengths, and for equal lengths its
        // running time does not depend on where the bytes differ.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(apiKey),
            Encoding.UTF8.GetBytes(headerKey));
    }

    /// <summary>
    /// Returns null when the username or tenant key is absent. It also returns null when parsing
    /// throws, for example on a malformed tenant GUID, because the catch block turns the exception
    /// into null.
    /// </summary>
    private static GetUserClaimsByUsernameAndIdPTenantIdRequestDto? MapToDtoFromQuery(IQueryCollection query)
    {
        try
        {
            var usernameKey = query.Keys.FirstOrDefault(k => k.Contains(UsernameKey, StringComparison.OrdinalIgnoreCase));
            var tenantIdKey = query.Keys.FirstOrDefault(k => k.Contains(IdPTenantIdKey, StringComparison.OrdinalIgnoreCase));
            var virtualTenantIdKey = query.Keys.FirstOrDefault(k => k.Contains(VirtualTenantIdKey, StringComparison.OrdinalIgnoreCase));
            var groupsKey = query.Keys.FirstOrDefault(k => k.Contains(GroupsKey, StringComparison.OrdinalIgnoreCase));
            
            // Check if we have the required properties
            if (usernameKey == null || tenantIdKey == null || 
                !query.TryGetValue(usernameKey, out var usernameValues) || 
                !query.TryGetValue(tenantIdKey, out var tenantIdValues))
            {
                Log.Debug("Required query parameters missing: EXTSYS_username or EXTSYS_idPTenantId");
                return null;
            }
            
            List<string>? groups = null;
            string? virtualTenantId = null;
            
            // Groups can be repeated values, so we need to handle that
            if (groupsKey != null && query.TryGetValue(groupsKey, out var groupsValues))
            {
                // A repeated key such as ?EXTSYS_groups=a&EXTSYS_groups=b yields ["a","b"].
                groups = groupsValues.ToList();
            }
            
            // VirtualTenantId is optional
            if (virtualTenantIdKey != null && query.TryGetValue(virtualTenantIdKey, out var virtualTenantIdValues))
            {
                // Only the first value is used; an empty value later maps to a null virtual tenant
                // id.
                virtualTenantId = virtualTenantIdValues.FirstOrDefault();
            }
                
            // Create the DTO from the query values
            return new GetUserClaimsByUsernameAndIdPTenantIdRequestDto
            {
                EXTSYS_Username = usernameValues,
                EXTSYS_IdPTenantId = Guid.Parse(tenantIdValues),
                EXTSYS_VirtualTenantId = string.IsNullOrEmpty(virtualTenantId) ? null : Guid.Parse(virtualTenantId),
                EXTSYS_Groups = groups
            };
        }
        catch (Exception ex)
        {
            Log.Error("Error mapping query parameters to DTO: {Exception}", ex);
            return null;
        }
    }

    /// <summary>
    /// On any failure, including an empty or invalid body, this returns a default JsonElement with
    /// ValueKind Undefined. MapToDto treats that as neither object nor array and returns null.
    /// </summary>
    private static async Task<JsonElement> ParseRequestBodyAsync(HttpContext context)
    {
        try
        {
            // This allows the body to be read multiple times if needed
            context.Request.EnableBuffering();
                
            // leaveOpen keeps the request body open when the reader is disposed, and bufferSize -1
            // selects the default buffer size.
            using var reader = new StreamReader(
                context.Request.Body,
                encoding: Encoding.UTF8,
                detectEncodingFromByteOrderMarks: true,
                bufferSize: -1,
                leaveOpen: true);
                
            var requestBody = await reader.ReadToEndAsync();
            
            // IMPORTANT: Reset position to beginning so model binding can read it later
            context.Request.Body.Position = 0;
                
            return JsonSerializer.Deserialize<JsonElement>(requestBody);
        }
        catch
        {
            Log.Error("An error occurred while parsing the request body in {Attribute}", "Error");
            return default;
        }
    }
    
    /// <summary>
    /// Unlike the query mapper, this uses First for the required keys, which throws when a key is
    /// absent; the catch block turns that into null. A present key with no values also makes First
    /// throw, with the same null result.
    /// </summary>
    private static GetUserClaimsByUsernameAndIdPTenantIdRequestDto? MapToDtoFromForm(IFormCollection form)
    {
        try
        {
            // Form submissions typically have directly mapped properties
            var usernameKey = form.Keys.First(k => k.Contains(UsernameKey, StringComparison.OrdinalIgnoreCase));
            var tenantIdKey = form.Keys.First(k => k.Contains(IdPTenantIdKey, StringComparison.OrdinalIgnoreCase));
            var virtualTenantIdKey = form.Keys.FirstOrDefault(k => k.Contains(VirtualTenantIdKey, StringComparison.OrdinalIgnoreCase));
            var groupsKey = form.Keys.FirstOrDefault(k => k.Contains(GroupsKey, StringComparison.OrdinalIgnoreCase));
            
            List<string>? groups = null;
            string? virtualTenantId = null;
            if (groupsKey != null)
            {
                // Takes every value of the groups field, so repeated fields each become one entry.
                groups = form[groupsKey].ToList();
            }
            
            if (virtualTenantIdKey != null)
            {
                virtualTenantId = form[virtualTenantIdKey].First();
            }
            
            var username = form[usernameKey].First();
            var tenantId = form[tenantIdKey].First();
            
            // Make sure we found the necessary form fields
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(tenantId))
            {
                Log.Debug("Required fields missing: EXTSYS_username or EXTSYS_idPTenantId");
                return null;
            }
            
                
            // Create the DTO from the form values
            return new GetUserClaimsByUsernameAndIdPTenantIdRequestDto
            {
                EXTSYS_Username = username,
                EXTSYS_IdPTenantId = Guid.Parse(tenantId),
                EXTSYS_VirtualTenantId =  string.IsNullOrEmpty(virtualTenantId) ? null : Guid.Parse(virtualTenantId),
                EXTSYS_Groups = groups
            };
        }
        catch (Exception ex)
        {
            Log.Error("Error mapping form data to DTO: {Exception}", ex);
            return null;
        }
    }
}
