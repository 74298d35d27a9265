using Brateria.DossierManager.Portal.Core.Files.Upload;

namespace Brateria.DossierManager.Portal.Subsets.Components;

/// <summary>
/// Observes the upload files of a dialog and lets the dialog re-render when one of them reports
/// progress or a new state.
/// </summary>
public class UploadFileObserver : IUploadFileObserver
{
    private readonly Action _onUpdate;

    public UploadFileObserver(Action onUpdate)
    {
        _onUpdate = onUpdate;
    }

    public void Update(IObservableUploadFile file)
    {
        _onUpdate();
    }
}
