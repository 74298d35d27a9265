/*
 * Holds the table and schema names used for user data.
 */
namespace Brateria.Users.Constants;

internal sealed class DatabaseConstants
{
    internal const string TableUser = "User";
    internal const string Schema = "Users";
}
