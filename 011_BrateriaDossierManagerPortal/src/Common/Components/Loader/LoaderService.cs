/*
 * Holds the loader text and progress. UpdateProgress stores the value and notifies
 * OnProgressChanged subscribers such as Loader, where null means hide.
 */
namespace Brateria.DossierManager.Portal.Common.Components.Loader;

public class LoaderService
{
    private int? _progress { get; set; }

    public string TitleText { get; set; } = "";

    public string SubText { get; set; } = "";

    public event Action<int?>? OnProgressChanged;

    public void UpdateProgress(int? value)
    {
        _progress = value;
        OnProgressChanged?.Invoke(_progress);
    }

    public void SetText(string title, string sub)
    {
        TitleText = title;
        SubText = sub;
    }
}
