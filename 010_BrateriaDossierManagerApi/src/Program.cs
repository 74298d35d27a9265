using Brateria.DossierManager.Api.Extensions;

// The first argument "secrets" runs the secrets management tool instead of the API.
if (args.Length > 0 && args[0] == "secrets")
{
    return StartupHelper.RunSecretsTool(args);
}

var builder = WebApplication.CreateBuilder(args);
StartupHelper.ConfigureSecrets(builder);
StartupHelper.SetupBuilder(builder);
var app = StartupHelper.BuildApp(builder);
StartupHelper.SeedTenants(app, builder);
app.Run();
return 0;
