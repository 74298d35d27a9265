// Stand-in for Azure Key Vault (secrets get/set/list) and the App Service managed-identity token endpoint.
// Not the vendor's code.

using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Brateria.Stubs.KeyVaultServer;

public static partial class KeyVaultServerApp
{
    public const string DefaultUrl = "https://127.0.0.1:5443";
    public const string DefaultProxyUrl = "http://127.0.0.1:5444";
    public const string TokenPath = "/msi/token";

    // A vault is reached by a name one label under the resource its tokens are for (myvault.vault.azure.net
    // answers for https://vault.azure.net): the client checks that. Names under localhost reach loopback through
    // the CONNECT proxy (LoopbackConnectProxy).
    public const string DefaultVaultHostName = "vault.localhost";
    private const string Section = "KeyVaultServer";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Builds the server; it listens on <see cref="DefaultUrl"/> unless --urls (or ASPNETCORE_URLS) says otherwise.
    /// Settings (section KeyVaultServer): IdentityHeader (required: the value callers send as X-IDENTITY-HEADER,
    /// their IDENTITY_HEADER), CertificateFile (where the PEM of the certificate made at start is written; default
    /// keyvault.pem in a brateria-keyvault folder under the temp folder), VaultHostName (the host name of the vault
    /// URI the callers use, put in the certificate; default <see cref="DefaultVaultHostName"/>), ProxyUrl (the loopback
    /// CONNECT proxy that reaches that name, the callers' HTTPS_PROXY; its port is used, on 127.0.0.1; default
    /// <see cref="DefaultProxyUrl"/>), TenantId (named in the challenge; a new one per start when unset),
    /// TokenLifetimeMinutes (default 60).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }

        var settings = builder.Configuration.GetSection(Section);
        var identityHeader = settings["IdentityHeader"];
        if (string.IsNullOrWhiteSpace(identityHeader))
        {
            throw new InvalidOperationException($"Set {Section}:IdentityHeader to the value the callers' IDENTITY_HEADER holds.");
        }

        var certificateFile = settings["CertificateFile"] ?? Path.Combine(Path.GetTempPath(), "brateria-keyvault", "keyvault.pem");
        var certificate = CreateCertificate(settings["VaultHostName"] ?? DefaultVaultHostName);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(certificateFile))!);
        File.WriteAllText(certificateFile, certificate.ExportCertificatePem());

        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        builder.Services.AddSingleton<SecretVault>();
        var proxy = new Uri(settings["ProxyUrl"] ?? DefaultProxyUrl);
        builder.Services.AddHostedService(provider => new LoopbackConnectProxy(
            new IPEndPoint(IPAddress.Loopback, proxy.Port), provider.GetRequiredService<ILogger<LoopbackConnectProxy>>()));
        builder.Services.AddSingleton(new TokenIssuer(TimeProvider.System, TimeSpan.FromMinutes(settings.GetValue("TokenLifetimeMinutes", 60))));

        var app = builder.Build();
        var tenantId = settings["TenantId"] ?? Guid.NewGuid().ToString();
        app.Logger.LogInformation("Certificate {Thumbprint} written to {CertificateFile}", certificate.Thumbprint, Path.GetFullPath(certificateFile));
        Map(app, identityHeader, tenantId);
        return app;
    }

    private static void Map(WebApplication app, string identityHeader, string tenantId)
    {
        // App Service managed identity (api-version 2019-08-01): GET ?resource=… with the X-IDENTITY-HEADER header.
        app.MapGet(TokenPath, (HttpRequest request, string? resource, TokenIssuer issuer) =>
        {
            if (!string.Equals(request.Headers["X-IDENTITY-HEADER"], identityHeader, StringComparison.Ordinal))
            {
                return Error(HttpStatusCode.Unauthorized, "Unauthorized", "The X-IDENTITY-HEADER header is missing or wrong.");
            }

            if (string.IsNullOrWhiteSpace(resource))
            {
                return Error(HttpStatusCode.BadRequest, "BadRequest", "The resource parameter is required.");
            }

            var (token, expiresOn) = issuer.Issue(resource);
            return Results.Json(new
            {
                access_token = token,
                expires_on = expiresOn.ToUnixTimeSeconds().ToString(),
                resource,
                token_type = "Bearer"
            });
        });

        var secrets = app.MapGroup("/secrets").AddEndpointFilter(async (context, next) =>
        {
            var request = context.HttpContext.Request;
            var resource = Resource(request);
            var authorization = request.Headers.Authorization.ToString();
            var issuer = context.HttpContext.RequestServices.GetRequiredService<TokenIssuer>();
            if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                || !issuer.IsValid(authorization["Bearer ".Length..].Trim(), resource))
            {
                // The challenge the client answers with a token for this resource; the authority names the tenant.
                context.HttpContext.Response.Headers.WWWAuthenticate =
                    $"Bearer authorization=\"{Origin(request)}/{tenantId}\", resource=\"{resource}\"";
                return Error(HttpStatusCode.Unauthorized, "Unauthorized", "AKV10000: Request is missing a Bearer or PoP token.");
            }

            return await next(context);
        });

        secrets.MapGet("", (HttpRequest request, SecretVault vault, int? maxresults, [Microsoft.AspNetCore.Mvc.FromQuery(Name = "$skiptoken")] string? skiptoken) =>
        {
            var all = vault.List();
            var take = maxresults is > 0 and <= 25 ? maxresults.Value : 25;
            var skip = int.TryParse(skiptoken, out var offset) && offset > 0 ? offset : 0;
            var page = all.Skip(skip).Take(take).Select(s => new
            {
                id = $"{Origin(request)}/secrets/{s.Name}",
                attributes = Attributes(s),
                contentType = s.ContentType,
                tags = s.Tags
            });
            var nextLink = skip + take < all.Count
                ? $"{Origin(request)}/secrets?api-version={request.Query["api-version"]}&maxresults={take}&$skiptoken={skip + take}"
                : null;
            return Results.Json(new { value = page, nextLink }, Json);
        });

        secrets.MapGet("/{name}/{version?}", (HttpRequest request, SecretVault vault, string name, string? version) =>
        {
            var secret = vault.Get(name, version);
            return secret == null
                ? Error(HttpStatusCode.NotFound, "SecretNotFound", $"A secret with (name/id) {name}{(string.IsNullOrEmpty(version) ? "" : "/" + version)} was not found in this key vault.")
                : Results.Json(Bundle(request, secret), Json);
        });

        secrets.MapPut("/{name}", async (HttpRequest request, SecretVault vault, string name) =>
        {
            if (!SecretName().IsMatch(name))
            {
                return Error(HttpStatusCode.BadRequest, "BadParameter", "The secret name must be 1-127 characters of 0-9, a-z, A-Z and -.");
            }

            JsonElement body;
            try
            {
                body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
            }
            catch (JsonException)
            {
                return Error(HttpStatusCode.BadRequest, "BadParameter", "The request body is not JSON.");
            }

            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty("value", out var value) || value.ValueKind != JsonValueKind.String)
            {
                return Error(HttpStatusCode.BadRequest, "BadParameter", "Property value is required.");
            }

            var contentType = body.TryGetProperty("contentType", out var type) && type.ValueKind == JsonValueKind.String ? type.GetString() : null;
            var tags = body.TryGetProperty("tags", out var tagsElement) && tagsElement.ValueKind == JsonValueKind.Object
                ? tagsElement.EnumerateObject().ToDictionary(t => t.Name, t => t.Value.ToString())
                : null;
            bool? enabled = body.TryGetProperty("attributes", out var attributes) && attributes.ValueKind == JsonValueKind.Object
                            && attributes.TryGetProperty("enabled", out var enabledElement) && enabledElement.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? enabledElement.GetBoolean()
                : null;

            var secret = vault.Set(name, value.GetString()!, contentType, tags, enabled);
            return Results.Json(Bundle(request, secret), Json);
        });
    }

    private static string Origin(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    // The resource a vault's tokens are for: its host name less the first label, as https://vault.azure.net is for
    // myvault.vault.azure.net.
    private static string Resource(HttpRequest request)
    {
        var host = request.Host.Host;
        var dot = host.IndexOf('.');
        return $"{request.Scheme}://{(dot > 0 && !IPAddress.TryParse(host, out _) ? host[(dot + 1)..] : host)}";
    }

    private static object Bundle(HttpRequest request, SecretVersion secret) => new
    {
        value = secret.Value,
        id = $"{Origin(request)}/secrets/{secret.Name}/{secret.Version}",
        attributes = Attributes(secret),
        contentType = secret.ContentType,
        tags = secret.Tags
    };

    private static object Attributes(SecretVersion secret) => new
    {
        enabled = secret.Enabled,
        created = secret.Created.ToUnixTimeSeconds(),
        updated = secret.Updated.ToUnixTimeSeconds(),
        recoveryLevel = "Purgeable"
    };

    private static IResult Error(HttpStatusCode status, string code, string message) =>
        Results.Json(new { error = new { code, message } }, Json, statusCode: (int)status);

    // Self-signed server certificate for the loopback address, made anew at every start.
    private static X509Certificate2 CreateCertificate(string vaultHostName)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        names.AddDnsName(vaultHostName);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        var now = DateTimeOffset.UtcNow;
        return request.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(30));
    }

    [GeneratedRegex("^[0-9a-zA-Z-]{1,127}$")]
    private static partial Regex SecretName();
}
