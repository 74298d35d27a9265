/*
 * An upload file that observers can register with, unregister from and be notified about.
 */
namespace Brateria.DossierManager.Portal.Core.Files.Upload;

public interface IObservableUploadFile : IUploadFile
{
    void RegisterObserver(IUploadFileObserver observer);
    void UnRegisterObserver(IUploadFileObserver observer);
    void Notify();
}
