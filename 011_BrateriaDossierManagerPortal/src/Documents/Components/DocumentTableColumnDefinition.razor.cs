/*
 * Code-behind for a Blazor component that offers per-document actions for a document table. The
 * parent supplies edit, delete and refresh callbacks, and the component injects services for
 * downloads, anonymization and navigation. A download fetches the file bytes from the document
 * service and streams them to a JavaScript function. Manual validation stores the current page in
 * session storage, then navigates to an external validation address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using Brateria.DossierManager.Portal.Core.Anonymize.Services;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Settings.Services;


namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class DocumentTableColumnDefinition
{
    [Parameter]
    public EventCallback<DocumentListItemViewModel> OnEdit { get; set; }

    [Parameter]
    public EventCallback<DocumentListItemViewModel> OnDelete { get; set; }

    [Parameter]
    public EventCallback<DocumentListItemViewModel> OnRefresh { get; set; }

    [Parameter]
    public bool ShowHierarchy { get; set; }

    [Inject]
    private ILogger<SubsetDocumentsTableActionBar> Logger { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    private SessionStorageService SessionStorageService { get; set; }

    [Inject]
    protected IAnonymizeService AnonymizeService { get; set; }

    [Inject]
    protected IJSRuntime JSRuntime { get; set; }

    [Inject]
    protected IDocumentService DocumentService { get; set; }

    private static bool IsContainer(string fileExtension)
    {
        // Lowercasing makes the lookup ignore the extension's casing; a null extension stays null
        // through the ?. operator.
        return FileExtensionConstants.ArchiveFileTypes.Contains(fileExtension?.ToLowerInvariant());
    }

    private async Task DownloadFile(Guid documentId, FileType fileType)
    {
        var downloadableFile = await DocumentService.DownloadFile(documentId, fileType);
        // The bytes are wrapped in a MemoryStream so that DotNetStreamReference can expose them to
        // JavaScript. Both are disposed only when the method ends, after the awaited interop call
        // returns.
        var content = downloadableFile.Content.ToArray();
        using var tmpStream = new MemoryStream(content);

        using var streamRef = new DotNetStreamReference(tmpStream);
        await JSRuntime.InvokeVoidAsync("downloadFileFromStream", downloadableFile.FileName, streamRef);
    }

    private async Task AnonymizeDocument(Guid documentId, int dossierId)
    {
        try
        {
            await DocumentService.AnonymizeDocument(documentId, dossierId);
        }
        catch (Exception ex)
        {
            Logger.LogError("An error occurred while anonymizing a document: {Exception}", ex);
        }

        // This runs whether or not anonymization threw, so the table reloads in both cases.
        await OnRefresh.InvokeAsync();
    }

    private async Task GoToManualValidation(Guid documentId, int DossierId)
    {
        var localReturUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
        // The base-relative path is stored before the service call, so it is saved even when no
        // validation address comes back.
        SessionStorageService.SetItem("returnUrl", localReturUrl);

        var validateResponse = await AnonymizeService.GetDocumentManualValidationUrlAsync(DossierId, documentId);

        if (validateResponse.ManualValidationUrl != null)
        {
            // The full current URI is escaped so its own '?' and '&' don't split the appended
            // query string.
            var returnUrl = Uri.EscapeDataString(NavigationManager.Uri);
            NavigationManager.NavigateTo(validateResponse.ManualValidationUrl + "?app=dossiermanager&returnurl=" + returnUrl);
        }
    }
}
