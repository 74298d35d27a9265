/*
 * Immutable settings record whose two root strings must be supplied when created.
 */
namespace Brateria.Files.Configuration;

public record FileSettings
{
    public required string FilesRoot { get; init; }
    public required string SystemFilesRoot { get; init; }
}
