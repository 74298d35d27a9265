// Stand-in SAML2 identity provider for the portal's sign-in (loopback only): metadata, single
// sign-on answering with a signed assertion for the user set in its settings, and single logout.
// Start: dotnet run --project stubs/Saml2IdP -- --urls http://127.0.0.1:5099
using ITfoxtec.Identity.Saml2;
using Microsoft.Extensions.Options;
using Saml2IdP;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(builder.Configuration["Urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5099");

builder.Services.Configure<Saml2IdPSettings>(builder.Configuration.GetSection("Saml2IdP"));
builder.Services.AddSingleton(provider =>
{
    var settings = provider.GetRequiredService<IOptions<Saml2IdPSettings>>().Value;
    var logger = provider.GetRequiredService<ILoggerFactory>().CreateLogger("Saml2IdP");
    return SigningCertificate.Load(settings, builder.Environment.ContentRootPath, logger);
});
builder.Services.AddSingleton<RelyingParties>();
builder.Services.AddControllers();

var app = builder.Build();
// Made at start, so the metadata carries the same certificate for the whole run.
app.Services.GetRequiredService<System.Security.Cryptography.X509Certificates.X509Certificate2>();
app.MapControllers();
app.Run();
