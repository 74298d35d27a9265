/*
 * Drives a dialog that starts a background comparison of a dossier's documents and reports the
 * outcome through a toast. A caller first passes the dossier id to SetData, which stores it and
 * loads the current comparison job state. CompareDocuments then uses that stored id to start the
 * job, keeps the returned job state, closes the dialog and invokes the close callback. Success and
 * failure both end in CloseCallBackInternal, which clears the stored id so the next SetData starts
 * fresh.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;

namespace Brateria.DossierManager.Portal.Dossiers.Components;

public partial class CompareDocumentsDialog : ComponentBase
{
    private Dialog _dialog = null!;

    private bool _errorOccurred;

    private int? DossierId { get; set; }
    private CompareDocumentsJobState? _jobState;

    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    protected IDossierService DossierService { get; set; } = default!;

    private RenviRo _toast { get; set; } = default!;

    public async Task CompareDocuments()
    {
        // Stops before any service call when the dialog reference was never bound.
        if (_dialog == null) throw new InvalidOperationException("Ref to _dialog is required!");

        try
        {
            // Without a prior SetData the id is null, so no comparison starts and the dialog is
            // not closed, but the close callback still runs.
            if (DossierId != null)
            {
                var response = await DocumentService.CompareDocuments(DossierId.Value);
                _jobState = response.JobState;
                _toast?.ShowSuccess("Het vergelijken van documenten wordt op de achtergrond uitgevoerd. Let Op: Als er gelijke documenten zijn, ziet u een * bij de documenten staan.", "Documenten worden vergeleken");
                await _dialog.Close();
            }

            CloseCallBackInternal();
        }
        catch (Exception)
        {
            // Any exception from the service call or the dialog close lands here, so the user sees
            // an error toast and the stored id is still cleared.
            _toast?.ShowError("Het vergelijken van documenten is mislukt. Probeer het nog eens.", "Documenten vergelijken mislukt.");
            CloseCallBackInternal();
        }
    }

    public async Task SetData(int dossierId)
    {
        DossierId = dossierId;

        _jobState = await DocumentService.GetCompareJobState(DossierId.Value);
    }

    private async void CloseCallBackInternal()
    {
        _errorOccurred = false;
        DossierId = null;
        await CloseCallBack.InvokeAsync();
    }

    [Inject]
    private IDocumentService DocumentService { get; set; } = default!;
}
