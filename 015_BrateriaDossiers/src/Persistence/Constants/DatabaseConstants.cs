/*
 * Holds the database schema name, Dossiers.
 */
namespace Brateria.Dossiers.Persistence.Constants;

internal sealed class DatabaseConstants
{
    internal const string Schema = "Dossiers";
}
