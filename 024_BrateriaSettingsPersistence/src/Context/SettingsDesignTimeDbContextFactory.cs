/*
 * Builds the context for EF Core design-time tools such as migrations, using the Npgsql provider
 * with a fixed local connection string.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Brateria.Settings.Persistence.Context;

internal sealed class SettingsDesignTimeDbContextFactory : IDesignTimeDbContextFactory<SettingsDbContext>
{
    public SettingsDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<SettingsDbContext>();
        optionsBuilder.UseNpgsql("Host=127.0.0.1;Port=5432;Database=DossierManager;Username=postgres", sqlOptions =>
        {
            // Each element of a parameterized collection becomes its own SQL parameter rather than
            // one array parameter.
            sqlOptions.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters);
        });

        return new(optionsBuilder.Options);
    }
}
