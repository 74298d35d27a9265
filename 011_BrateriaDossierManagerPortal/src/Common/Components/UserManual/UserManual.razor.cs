/*
 * Gives two ways to reach the user manual: opening the bundled HTML help pages in a new browser
 * tab, or downloading a file fetched from the document service. Both paths go through named script
 * functions over JS interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;

namespace Brateria.DossierManager.Portal.Common.Components.UserManual;

public partial class UserManual
{
    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    [Inject]
    public required NavigationManager NavigationManager { get; set; }


    [Inject]
    private IDocumentService DocumentService { get; set; }

    private void GoToUserManual()
    {
        // BaseUri always ends with a slash, so the relative path is appended directly.
        var url = NavigationManager.BaseUri + "HelpFiles/UserManual/nl/index.html";

        // The call is not awaited, so the method returns before the script has run.
        JSRuntime.InvokeVoidAsync("openInNewTab", url);
    }

    private async Task DownloadUserManual()
    {
        var userManual = await DocumentService.DownloadUserManual();

        if(userManual == null)
        {
            // When there is no result, the method stops with an exception instead of calling the
            // script with no content.
            throw new ArgumentNullException("User Manual could not be downloaded.");
        }

        // The bytes are wrapped in a MemoryStream that DotNetStreamReference streams to the
        // browser. Both using declarations dispose the streams after the interop call completes.
        var content = userManual.Content.ToArray();

        using var tmpStream = new MemoryStream(content);
        using var streamRef = new DotNetStreamReference(tmpStream);
        await JSRuntime.InvokeVoidAsync("downloadFileFromStream", userManual.FileName, streamRef);
    }
}
