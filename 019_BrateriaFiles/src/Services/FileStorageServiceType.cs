/*
 * Where file storage lives. Values start at 1, so a default 0 matches neither member.
 */
namespace Brateria.Files.Services;

public enum FileStorageServiceType
{
 Database = 1,
 InFileSystem = 2
}
