/*
 * Starts the real portal on a free loopback port and points its identity-provider metadata setting
 * at a temp file that this class writes. The tests then drive sign-in, return-address handling and
 * both logout paths over HTTP. A self-signed certificate, published in that metadata as the
 * provider's signing key, signs the forged responses built by SignedResponse. xUnit creates a new
 * instance for each test, so each test gets its own certificate, metadata file and portal through
 * InitializeAsync and DisposeAsync. The client neither follows redirects nor stores cookies, so
 * tests read Location and Set-Cookie themselves and forward the session cookie by hand.
 */
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens.Saml2;
using Xunit;
using PortalProgram = Brateria.DossierManager.Portal.Program;

namespace Brateria.Tests.Portal.Host;

/// <summary>
/// The portal built as its Program builds it, served on loopback, signing in against an identity
/// provider whose metadata (a signing certificate made here) is read from a file.
/// </summary>
public sealed class PortalSignInTests : IAsyncLifetime
{
    /// <summary>
    /// Used both as the entity id in the metadata and as the issuer of every forged response.
    /// </summary>
    private const string IdPIssuer = "urn:test:idp";
    /// <summary>
    /// Passed to CreateSecurityToken as the assertion's audience, so it must be the portal's own
    /// issuer name.
    /// </summary>
    private const string PortalIssuer = "urn:brateria:dossiermanager:portal";
    /// <summary>
    /// Nothing listens on these addresses; tests only compare redirect targets and form actions
    /// against them.
    /// </summary>
    private static readonly Uri SingleSignOn = new("http://127.0.0.1:5999/saml/login");
    private static readonly Uri SingleLogout = new("http://127.0.0.1:5999/saml/logout");

    private readonly X509Certificate2 _idpCertificate = CreateCertificate();
    /// <summary>
    /// A per-instance file name keeps instances that run at the same time from overwriting each
    /// other's metadata.
    /// </summary>
    private readonly string _metadataFile = Path.Combine(Path.GetTempPath(), $"idp-metadata-{Guid.NewGuid():N}.xml");
    private WebApplication _portal = null!;
    private Uri _baseAddress = null!;

    public async Task InitializeAsync()
    {
        await WriteIdPMetadataAsync();

        // contentRoot and applicationName point the builder at the portal project, so it loads
        // that project's settings; port 0 lets the OS pick a free port, and the last argument
        // overrides the metadata location.
        var builder = PortalProgram.CreateBuilder(
        [
            $"--contentRoot={PortalDirectory()}",
            $"--applicationName={typeof(PortalProgram).Assembly.GetName().Name}",
            "--Kestrel:Endpoints:Http:Url=http://127.0.0.1:0",
            $"--Authentication:Configuration:IdPMetadata={_metadataFile}",
        ]);
        _portal = PortalProgram.BuildApp(builder);
        await _portal.StartAsync();
        // The bound address is known only after StartAsync, so it is read from the server's
        // addresses feature.
        var address = _portal.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        // The trailing slash makes relative URIs such as "Auth/AssertionConsumerService" resolve
        // under the base address instead of replacing its last segment.
        _baseAddress = new Uri(address + "/");
    }

    public async Task DisposeAsync()
    {
        await _portal.StopAsync();
        await _portal.DisposeAsync();
        File.Delete(_metadataFile);
    }

    [Fact]
    public async Task Anonymous_visitor_is_sent_through_the_identity_provider_and_signed_in_on_return()
    {
        using var client = Client();

        // The home page sends an anonymous visitor to the portal's sign-in endpoint ...
        var home = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        // Location may be relative, so it is resolved against the base address before its path is
        // compared.
        var login = new Uri(_baseAddress, home.Headers.Location!);
        Assert.Equal("/Auth/Login", login.AbsolutePath);

        // ... which sends a SAML request to the identity provider, keeping the page to return to.
        var toIdP = await client.GetAsync(login);
        Assert.Equal(HttpStatusCode.Redirect, toIdP.StatusCode);
        var idpLocation = toIdP.Headers.Location!;
        // Compares only scheme, host, port and path, because the query carries the generated
        // SAMLRequest and RelayState.
        Assert.Equal(SingleSignOn.GetLeftPart(UriPartial.Path), idpLocation.GetLeftPart(UriPartial.Path));
        var query = HttpUtility.ParseQueryString(idpLocation.Query);
        Assert.False(string.IsNullOrEmpty(query["SAMLRequest"]));
        // The relay state goes back unchanged in the response post and carries the page to return
        // to.
        var relayState = query["RelayState"]!;

        // The identity provider answers with a signed assertion; the portal signs the user in and
        // returns to the page.
        var answer = await client.PostAsync("/Auth/AssertionConsumerService", SignedResponse(relayState));
        Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
        // The return page chosen during login, here "/", comes back through the relay state.
        Assert.Equal("/", answer.Headers.Location!.OriginalString);
        // The session cookie's name is the cookie prefix followed by the SAML2 scheme name; its
        // presence shows the sign-in took place.
        Assert.Contains(answer.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith(CookieAuthenticationDefaults.CookiePrefix + ITfoxtec.Identity.Saml2.Schemas.Saml2Constants.AuthenticationScheme + "=", StringComparison.Ordinal));
    }

    [Fact]
    public async Task A_return_address_outside_the_portal_becomes_the_home_page()
    {
        using var client = Client();

        // Passes an absolute address on another host as returnUrl.
        var toIdP = await client.GetAsync("/Auth/Login?returnUrl=" + Uri.EscapeDataString("https://elsewhere.example/steal"));

        Assert.Equal(HttpStatusCode.Redirect, toIdP.StatusCode);
        var relayState = HttpUtility.ParseQueryString(toIdP.Headers.Location!.Query)["RelayState"]!;
        // Decodes the relay state with the library's own binding to read its ReturnUrl, which must
        // have been replaced by "/".
        var binding = new Saml2RedirectBinding { RelayState = relayState };
        Assert.Equal("/", binding.GetRelayStateQuery()["ReturnUrl"]);
    }

    [Fact]
    public async Task The_single_logout_address_in_the_metadata_signs_the_visitor_out()
    {
        using var client = Client();
        // Signs in as in the first test and keeps only the name=value part of the session cookie
        // for reuse.
        var relayState = HttpUtility.ParseQueryString((await client.GetAsync("/Auth/Login")).Headers.Location!.Query)["RelayState"]!;
        var answer = await client.PostAsync("/Auth/AssertionConsumerService", SignedResponse(relayState));
        var session = answer.Headers.GetValues("Set-Cookie").First(cookie => cookie.StartsWith(CookieAuthenticationDefaults.CookiePrefix + ITfoxtec.Identity.Saml2.Schemas.Saml2Constants.AuthenticationScheme + "=", StringComparison.Ordinal)).Split(';')[0];

        var metadata = await client.GetStringAsync("/Metadata");
        // Reads the portal's own single logout location from its published metadata, so the test
        // does not hard-code the route.
        var logout = new Uri(Regex.Match(metadata, "SingleLogoutService [^>]*? Location=\"(?<url>[^\"]+)\"").Groups["url"].Value);

        // Only path and query are used, so the request goes to this portal's base address whatever
        // host the metadata names.
        var request = new HttpRequestMessage(HttpMethod.Post, logout.PathAndQuery);
        request.Headers.Add("Cookie", session);
        var signedOut = await client.SendAsync(request);

        Assert.Equal(HttpStatusCode.Redirect, signedOut.StatusCode);
        // TrimStart('~') accepts an app-relative "~/" as well as "/".
        Assert.Equal("/", signedOut.Headers.Location!.OriginalString.TrimStart('~'));
        // A Set-Cookie with the same name and an empty value shows the session cookie being
        // cleared.
        Assert.Contains(signedOut.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith(session.Split('=')[0] + "=;", StringComparison.Ordinal));
    }

    [Fact]
    public async Task Logout_sends_the_logout_request_to_the_identity_providers_logout_address()
    {
        // The portal reads the metadata on its first request, so this identity provider names a
        // logout address.
        await WriteIdPMetadataAsync(SingleLogout);
        using var client = Client();
        var relayState = HttpUtility.ParseQueryString((await client.GetAsync("/Auth/Login")).Headers.Location!.Query)["RelayState"]!;
        var answer = await client.PostAsync("/Auth/AssertionConsumerService", SignedResponse(relayState));
        var session = answer.Headers.GetValues("Set-Cookie").First(cookie => cookie.StartsWith(CookieAuthenticationDefaults.CookiePrefix + ITfoxtec.Identity.Saml2.Schemas.Saml2Constants.AuthenticationScheme + "=", StringComparison.Ordinal)).Split(';')[0];

        var request = new HttpRequestMessage(HttpMethod.Get, "/Auth/Logout");
        request.Headers.Add("Cookie", session);
        var signedOut = await client.SendAsync(request);

        // Logout answers 200 with an HTML form aimed at the provider's logout address, matching
        // the HTTP-POST binding written into the metadata, instead of a redirect.
        Assert.Equal(HttpStatusCode.OK, signedOut.StatusCode);
        var form = await signedOut.Content.ReadAsStringAsync();
        Assert.Contains($"action=\"{SingleLogout}\"", form);
        Assert.Contains("name=\"SAMLRequest\"", form);
    }

    private async Task WriteIdPMetadataAsync(Uri? singleLogout = null)
    {
        // The metadata itself is unsigned; the certificate only appears as the provider's signing
        // key.
        var descriptor = new EntityDescriptor(new Saml2Configuration { Issuer = IdPIssuer }, signMetadata: false)
        {
            ValidUntil = 1,
            IdPSsoDescriptor = new IdPSsoDescriptor
            {
                SigningCertificates = [_idpCertificate],
                SingleSignOnServices = [new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = SingleSignOn }]
            }
        };
        // The logout service is optional, so other tests run against a provider that names none.
        if (singleLogout is not null)
            descriptor.IdPSsoDescriptor.SingleLogoutServices = [new SingleLogoutService { Binding = ProtocolBindings.HttpPost, Location = singleLogout }];
        // Overwrites any earlier file, which lets a test replace the metadata before the portal
        // reads it.
        await File.WriteAllTextAsync(_metadataFile, new Saml2Metadata(descriptor).CreateMetadata().ToXml());
    }

    /// <summary>
    /// No automatic redirects and no cookie container, so each test inspects every redirect and
    /// cookie itself.
    /// </summary>
    private HttpClient Client() => new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = _baseAddress };

    /// <summary>
    /// Builds the form body an identity provider would post: a response whose assertion and
    /// envelope are both signed with the test certificate, bound with the given relay state.
    /// </summary>
    private FormUrlEncodedContent SignedResponse(string relayState)
    {
        var configuration = new Saml2Configuration
        {
            Issuer = IdPIssuer,
            SigningCertificate = _idpCertificate,
            AuthnResponseSignType = Saml2AuthnResponseSignTypes.SignAssertionAndResponse,
        };
        // Destination must be the assertion consumer URL under the running base address; the
        // claims give a name and the IsTenantHandler role.
        var response = new Saml2AuthnResponse(configuration)
        {
            Status = Saml2StatusCodes.Success,
            Destination = new Uri(_baseAddress, "Auth/AssertionConsumerService"),
            NameId = new Saml2NameIdentifier("3f2b8c1e-4a5d-4e7f-9b10-2c3d4e5f6a7b"),
            SessionIndex = Guid.NewGuid().ToString("N"),
            ClaimsIdentity = new ClaimsIdentity(
            [
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "jan.jansen@example.test"),
                new Claim(ClaimTypes.Role, "IsTenantHandler"),
            ], "test-idp"),
        };
        response.CreateSecurityToken(PortalIssuer, subjectConfirmationLifetime: 5, issuedTokenLifetime: 60);
        // The POST binding renders an HTML form whose hidden inputs hold the fields the portal
        // expects.
        var post = new Saml2PostBinding { RelayState = relayState }.Bind(response);

        // Pulls name/value pairs out of the hidden inputs and HTML-decodes the values, turning the
        // rendered form into a body that HttpClient can post.
        var fields = Regex.Matches(post.PostContent, "<input type=\"hidden\" name=\"(?<name>[^\"]+)\" value=\"(?<value>[^\"]*)\"")
            .ToDictionary(m => m.Groups["name"].Value, m => WebUtility.HtmlDecode(m.Groups["value"].Value));
        return new FormUrlEncodedContent(fields);
    }

    /// <summary>
    /// A self-signed RSA-2048, SHA-256 certificate valid from one day back to one day ahead, so it
    /// is already valid despite small clock differences.
    /// </summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=test-idp", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Exporting to PKCS#12 and loading it back gives a certificate that holds its own private
        // key, independent of the rsa and certificate objects disposed here.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
    }

    /// <summary>
    /// Walks up from the test output folder to the first folder containing the solution file and
    /// returns the portal project folder beneath it; if no such folder exists, directory ends as
    /// null and the last line throws.
    /// </summary>
    private static string PortalDirectory()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (directory is not null && !File.Exists(Path.Combine(directory.FullName, "Brateria.sln")))
        {
            directory = directory.Parent;
        }
        return Path.Combine(directory!.FullName, "011_BrateriaDossierManagerPortal");
    }
}
