/*
 * Builds a UsersDbContext for Entity Framework Core design-time tooling such as migrations, using
 * the Npgsql PostgreSQL provider with a fixed connection string.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Brateria.Users.Context;

internal sealed class UsersDesignTimeDbContextFactory : IDesignTimeDbContextFactory<UsersDbContext>
{
    public UsersDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<UsersDbContext>();
        optionsBuilder.UseNpgsql("Host=127.0.0.1;Port=5432;Database=DossierManager;Username=postgres",
        sqlOptions =>
        {
            // Collections used as query parameters are expanded into one parameter per element
            // instead of a single array parameter.
            sqlOptions.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters);
        });


        return new UsersDbContext(optionsBuilder.Options);
    }
}
