/*
 * Code-behind for an authorized upload page routed by dossier id. On initialization it reads an
 * optional subsetId value from the query string of the current URL. After the first render it
 * calls the JavaScript function refreshTooltips.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Primitives;

using Microsoft.AspNetCore.WebUtilities;

namespace Brateria.DossierManager.Portal.Documents.Pages;

[Route("/dossier/{DossierId:int}/documents/upload")]
[Authorize]
public partial class UploadDocuments : ComponentBase
{
    [Inject]
    protected IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public int DossierId { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Not a routed parameter; it is set only from the query string in OnInitialized.
    /// </summary>
    public Guid? SubsetId { get; set; }

    protected override void OnInitialized()
    {
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // SubsetId stays null when subsetId is absent or not a valid GUID, so "?subsetId=abc"
        // leaves it unset.
        if (query.TryGetValue("subsetId", out var subsetIdValue) &&
            Guid.TryParse(subsetIdValue, out var parsedSubsetId))
        {
            SubsetId = parsedSubsetId;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The call runs only once, after the first render has produced the page markup.
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
        }

        await base.OnAfterRenderAsync(firstRender);
    }
}
