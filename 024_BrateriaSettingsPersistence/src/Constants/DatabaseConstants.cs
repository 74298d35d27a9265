/*
 * Declares the database schema name Settings as an internal constant.
 */
namespace Brateria.Settings.Persistence.Constants;

internal sealed class DatabaseConstants
{
    internal const string Schema = "Settings";
}
