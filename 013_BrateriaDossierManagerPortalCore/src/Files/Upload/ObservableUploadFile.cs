/*
 * Wraps a browser-selected file as an observable upload item. Each progress report and each state
 * change updates its fields and then calls Update on every registered observer, passing the item
 * itself. It starts Pending, copies name, type and size once, and returns the same progress
 * handler instance on every call.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Brateria.DossierManager.Portal.Core.Files.Upload;

public sealed class ObservableUploadFile : IObservableUploadFile
{
    private readonly List<IUploadFileObserver> _observers = [];
    private UploadFileStates _uploadState;
    private string _uploadStateMessage;

    private readonly IBrowserFile _file;
    private readonly IProgress<double> _progressHandler;
    public string Name { get; }
    public string Type { get; }
    public long Size { get; }
    public double UploadProgress { get; set; }

    public ObservableUploadFile(IBrowserFile file)
    {
        _file = file;
        // Progress<double> runs this callback on the synchronization context captured when the
        // item is constructed, so observers are notified there.
        _progressHandler = new Progress<double>((report) =>
        {
            UploadProgress = report;
            Notify();
        });
        _uploadState = UploadFileStates.Pending;
        Name = _file.Name;
        Type = _file.ContentType;
        Size = _file.Size;
    }

    public IProgress<double> GetProgressHandler()
    {
        return _progressHandler;
    }

    public UploadFileStates GetState()
    {
        return _uploadState;
    }

    public Stream OpenReadStream()
    {
        // The cap is 2 GiB (2,147,483,648 bytes), and a larger file makes the browser stream
        // throw.
        return _file.OpenReadStream(2L * 1024 * 1024 * 1024);
    }

    public string GetUploadStateMessage()
    {
        return _uploadStateMessage;
    }

    public void SetState(UploadFileStates newState, string stateMessage)
    {
        _uploadState = newState;
        _uploadStateMessage = stateMessage;
        Notify();
    }

    public void RegisterObserver(IUploadFileObserver observer)
    {
        _observers.Add(observer);
    }

    public void UnRegisterObserver(IUploadFileObserver observer)
    {
        _observers.Remove(observer);
    }

    public void Notify()
    {
        foreach (IUploadFileObserver o in _observers)
        {
            o.Update(this);
        }
    }
}
