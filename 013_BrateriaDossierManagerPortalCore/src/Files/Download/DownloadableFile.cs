namespace Brateria.DossierManager.Portal.Core.Files.Download;

/// <summary>
/// A downloaded file: its bytes and the name the server gave it. The bytes are copied out of the
/// stream when the file is made, so the stream may be disposed afterwards.
/// </summary>
public record DownloadableFile
{
    public DownloadableFile(MemoryStream content, string fileName)
    {
        Content = content.ToArray();
        FileName = fileName;
    }

    public byte[] Content { get; init; }

    public string FileName { get; init; }
}
