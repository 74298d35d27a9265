/*
 * Callback contract that receives an observable upload file.
 */
namespace Brateria.DossierManager.Portal.Core.Files.Upload;

public interface IUploadFileObserver
{
    void Update(IObservableUploadFile file);
}
