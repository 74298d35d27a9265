/*
 * A confirmation dialog component that marks a chosen set of documents in a dossier as removed.
 * The parent first calls SetData to load the document ids, the dossier id, the subset and flags.
 * MarkDocumentsAsRemoved then sends the ids to the document service together with the user's
 * refusal ground, note and detach-children choice. It shows a toast, invokes the submit callback
 * and resets through CloseCallBackInternal. Both success and failure clear the loaded data, so
 * each opening needs a fresh SetData call.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class ConfirmDeleteDocumentsDialog : ComponentBase
{
	private IReadOnlyCollection<Guid> DocumentIds { get; set; } = new List<Guid>();
    private Dialog? _dialog;
	private bool AllDocumentsCanBeDeleted { get; set; } = true;
	private bool _errorOccurred;
	private bool _detachChildren = false;

	[Parameter, EditorRequired]
	public bool? IsVisible { get; set; }

	[Parameter, EditorRequired]
	public EventCallback OnSubmitCallBack { get; set; }

	[Parameter, EditorRequired]
	public EventCallback CloseCallBack { get; set; }

	[Inject] protected IDocumentService DocumentService { get; set; } = default!;
	[Inject] protected ISubsetService SubsetService { get; set; } = default!;

	private int? DossierId { get; set; } = null;
	private Guid? SubsetId { get; set; } = null;
    public bool HasChildren { get; set; } = false;

	private RenviRo? _toast;
	private bool _inputIsValid = false;

	private bool _changePosition = false;
	private string? _selectedRefusalGround = null;
	private string? _note;

	public async Task MarkDocumentsAsRemoved()
	{
        try
        {
            // DossierId stays null until SetData runs and becomes null again after every reset.
            // The exception thrown here is caught below, so an unloaded dialog shows the error
            // toast and closes without calling the service.
            if (DossierId == null)
            {
                throw new InvalidOperationException($"{nameof(DossierId)} should have value.");
            }

            // When the caller flags that not every selected document can be deleted, the warning
            // is shown but the full id list is still sent. The success toast further down is then
            // skipped.
            if (!AllDocumentsCanBeDeleted)
            {
                _toast?.ShowWarning("LET OP! U kunt alleen documenten verwijderen die de status 'Nieuw', 'Uitval', 'Fout', 'Klaar', 'Uitgesteld' of 'Klaar voor validatie' hebben. Hierdoor worden niet alle door u geselecteerde documenten verwijderd.", "Foutieve documentselectie");
            }

            await DocumentService.MarkDocumentsAsRemoved(DocumentIds, DossierId.Value, _selectedRefusalGround, _note, _detachChildren);

            if (AllDocumentsCanBeDeleted)
            {
                _toast?.ShowSuccess("Het verwijderen van de documenten is gelukt.", "Documenten verwijderd.");
            }

            // The parent's submit handler is awaited before local state is cleared and the close
            // callback fires.
            await OnSubmitCallBack.InvokeAsync();
            CloseCallBackInternal();
        }
        catch (Exception)
        {
            _toast?.ShowError("Het verwijderen van de documenten is mislukt. Probeer het nog eens.", "Documenten verwijderen mislukt.");
            CloseCallBackInternal();
        }
	}

	/// <summary>
	/// hasChildren defaults to false, so callers that omit it get a dialog where HasChildren is
	/// false.
	/// </summary>
	public void SetData(IReadOnlyCollection<Guid> documentIds, int dossierId, Guid? subsetId, bool allDocumentsCanBeDeleted, bool hasChildren = false)
	{
        HasChildren = hasChildren;

        DocumentIds = documentIds;
		DossierId = dossierId;
		SubsetId = subsetId;
		AllDocumentsCanBeDeleted = allDocumentsCanBeDeleted;
	}

	/// <summary>
	/// Clears what SetData loaded and the user's input (refusal ground, note, detach choice), so
	/// the next opening starts from the field defaults.
	/// </summary>
	private async void CloseCallBackInternal()
	{
		_errorOccurred = false;
        _detachChildren = false;
        HasChildren = false;
        DocumentIds = new List<Guid>();
		DossierId = null;
		_selectedRefusalGround = null;
		_note = null;
		AllDocumentsCanBeDeleted = true;
		await CloseCallBack.InvokeAsync();
	}
}
