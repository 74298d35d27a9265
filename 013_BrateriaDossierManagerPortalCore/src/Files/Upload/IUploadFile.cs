/*
 * An upload in progress, with its name, type, size and readable content. It also has a settable
 * progress value with an IProgress<double> handler, and a state with a message.
 */
namespace Brateria.DossierManager.Portal.Core.Files.Upload;

public interface IUploadFile
{
    double UploadProgress { get; set; }
    string Name { get; }
    string Type { get; }
    long Size { get; }
    IProgress<double> GetProgressHandler();
    UploadFileStates GetState();
    string GetUploadStateMessage();
    Stream OpenReadStream();
    void SetState(UploadFileStates newState, string stateMessage);
}
