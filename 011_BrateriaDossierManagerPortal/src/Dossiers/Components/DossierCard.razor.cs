/*
 * Shows one dossier as a card. After the first render it attaches an overflow tooltip to the name
 * element through JavaScript and refreshes the page's tooltips. Opening the card logs the dossier
 * id, clears tooltips through JavaScript and then navigates to that dossier's documents route.
 * GetDeadlineColor maps the deadline status to a CSS color name.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Core.Constants;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
namespace Brateria.DossierManager.Portal.Dossiers.Components;

public partial class DossierCard : ComponentBase
{
    [Parameter, EditorRequired]
    public DossierViewModel Dossier { get; set; } = default!;

    [Inject]
    protected NavigationManager navigationManager { get; set; } = null!;

    [Inject]
    protected IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private ILogger<DossierCard> Logger { get; set; } = default!;

    /// <summary>
    /// An element reference is only usable after rendering, which is why it is read in
    /// OnAfterRenderAsync.
    /// </summary>
    private ElementReference _nameSpan;

    private async Task GoToDossier()
    {
        // The IsEnabled check skips the logging call when the Information level is off.
        if (Logger.IsEnabled(LogLevel.Information))
        {
            Logger.LogInformation("Dossier with id: {DossierId} has been opened.", Dossier.Id);
        }
        // Clean old tooltips before the full page reloads
        await JSRuntime.InvokeVoidAsync("cleanupTooltips");
        // Tooltips are cleaned up before this navigation starts.
        navigationManager.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId.Invoke(Dossier.Id));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initOverflowTooltip", _nameSpan, Dossier.DossierName);
            await JSRuntime.InvokeVoidAsync("refreshTooltips");
            // This requests one more render. On that pass firstRender is false, so the JavaScript
            // setup does not run again.
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    public string GetDeadlineColor()
    {
        // Expired is red and near expiry is orange. Every other status, including any added later,
        // is black.
        return Dossier.DeadlineStatus switch
        {
            Brateria.Dossiers.Contracts.V1.Dossier.Enums.DeadlineStatus.Expired => "red",
            Brateria.Dossiers.Contracts.V1.Dossier.Enums.DeadlineStatus.NearExpiry => "orange",
            _ => "black"
        };
    }
}
