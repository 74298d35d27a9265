namespace Brateria.DossierManager.Portal.Core.Files.Upload;

/// <summary>
/// Implicit numbering runs from Pending at 0 to Failed at 4.
/// </summary>
public enum UploadFileStates
{
    Pending,
    Uploading,
    Completed,
    Warning,
    Failed
}
