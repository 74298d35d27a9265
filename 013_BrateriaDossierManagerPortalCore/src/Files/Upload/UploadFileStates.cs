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
    Failed,

    // The names the upload wizard and table use for the same states.
    Uploaded = Completed,
    Success = Completed,
    Error = Failed
}
