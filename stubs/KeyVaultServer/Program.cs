// Stand-in for Azure Key Vault (secrets) and the App Service managed-identity token endpoint that
// DefaultAzureCredential asks first: serves HTTPS on loopback with a self-signed certificate made at
// start, written as PEM to KeyVaultServer:CertificateFile so the caller's process can trust it.
// Own code written from the calls Azure.Security.KeyVault.Secrets and Azure.Identity make; not the vendor's code.
// Start: dotnet run --project stubs/KeyVaultServer -- --urls https://127.0.0.1:5443
//        --KeyVaultServer:IdentityHeader <header> --KeyVaultServer:CertificateFile /var/tmp/keyvault-trust/keyvault.pem
// The vault URI is then https://vault.localhost:5443/ (reached through the CONNECT proxy http://127.0.0.1:5444,
// the caller's HTTPS_PROXY) and the token endpoint https://127.0.0.1:5443/msi/token.

Brateria.Stubs.KeyVaultServer.KeyVaultServerApp.Build(args).Run();
