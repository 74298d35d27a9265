/*
 * Builds DossiersDbContext for EF Core design-time tools, using Npgsql with a fixed local
 * connection string.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Brateria.Dossiers.Persistence.Context;

internal sealed class DossiersDesignTimeDbContextFactory
    : IDesignTimeDbContextFactory<DossiersDbContext>
{
    public DossiersDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<DossiersDbContext>();

        optionsBuilder.UseNpgsql(
            "Host=127.0.0.1;Port=5432;Database=DossierManager;Username=postgres",
            sqlOptions =>
            {
                // Uses the same collection-parameter mode as AddDataAccessDossiers. The timeout
                // and retry settings from that method are not applied here.
                sqlOptions.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters);
            }
        );

        return new DossiersDbContext(optionsBuilder.Options);
    }
}
