// Stand-in SAML2 identity provider: its signing certificate, from a file or made at start.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Saml2IdP;

public static class SigningCertificate
{
    public static X509Certificate2 Load(Saml2IdPSettings settings, string contentRoot, ILogger logger)
    {
        var file = settings.SigningCertificateFile;
        if (!string.IsNullOrWhiteSpace(file))
        {
            var path = Path.IsPathRooted(file) ? file : Path.Combine(contentRoot, file);
            if (File.Exists(path))
            {
                logger.LogInformation("Signing certificate read from {Path}", path);
                return X509CertificateLoader.LoadPkcs12FromFile(path, settings.SigningCertificatePassword,
                    X509KeyStorageFlags.Exportable);
            }

            var made = Create(settings.Issuer);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, made.Export(X509ContentType.Pkcs12, settings.SigningCertificatePassword));
            logger.LogInformation("Signing certificate made and saved to {Path}", path);
            return made;
        }

        logger.LogInformation("Signing certificate made for this run (no SigningCertificateFile set)");
        return Create(settings.Issuer);
    }

    private static X509Certificate2 Create(string issuer)
    {
        using var rsa = RSA.Create(2048);
        var subject = new X500DistinguishedName("CN=" + issuer.Replace(",", " ").Replace("=", " "));
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        var now = DateTimeOffset.UtcNow;
        using var certificate = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(2));
        // Exported and read back so the private key is a persisted, usable key on every platform.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
    }
}
