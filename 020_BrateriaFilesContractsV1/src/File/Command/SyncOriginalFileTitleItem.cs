/*
 * Carries one file's external GUID and the title to sync onto that file.
 */
namespace Brateria.Files.Contracts.V1.File.Command;

public record SyncOriginalFileTitleItem
{
    public Guid FileExternalId { get; set; }

    public string Title { get; set; }
}
