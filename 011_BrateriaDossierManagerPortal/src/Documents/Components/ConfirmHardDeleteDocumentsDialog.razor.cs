/*
 * A confirmation dialog component that permanently deletes documents. SetData loads the ids,
 * dossier and subset and clears the error flag. DeleteDocuments calls the document service with
 * detachChildren false, shows a toast, and on success notifies the parent and closes. On failure
 * the dialog stays open with _errorOccurred set.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class ConfirmHardDeleteDocumentsDialog : ComponentBase
{
	private List<Guid> DocumentIds { get; set; } = new();
    private Dialog? _dialog;
	private bool _errorOccurred;

	[Parameter, EditorRequired]
	public bool? IsVisible { get; set; }

	[Parameter, EditorRequired]
	public EventCallback OnSubmitCallBack { get; set; }

	[Parameter, EditorRequired]
	public EventCallback CloseCallBack { get; set; }

	[Inject] protected IDocumentService DocumentService { get; set; } = default!;
	[Inject] protected ISubsetService SubsetService { get; set; } = default!;
	
	private int DossierId { get; set; }
	private Guid? SubsetId { get; set; }

	private RenviRo _toast;
    [Parameter]
    public bool HasChildren { get; set; } = false;

    public async Task DeleteDocuments()
	{
		try
		{
			// With an empty id list the service is not called, yet the success toast and both
			// callbacks still run.
			if (DocumentIds.Count > 0)
			{
				// The spread copies DocumentIds into a new collection before it is passed to the
				// service.
				await DocumentService.DeleteDocuments([.. DocumentIds], DossierId, detachChildren: false);
			}

			_toast?.ShowSuccess("Het definitief verwijderen van de documenten is gelukt.", "Documenten definitief verwijderd.");

	        await OnSubmitCallBack.InvokeAsync();
			CloseCallBackInternal();
		}
		catch (Exception)
		{
			_toast?.ShowError("Het definitief verwijderen van de documenten is mislukt. Probeer het nog eens.", "Documenten definitief verwijderen mislukt.");
			// The dialog is not closed here, so the ids stay loaded and the user can retry. The
			// flag is cleared again by SetData or by closing.
			_errorOccurred = true;
		}
	}

	public void SetData(List<Guid> documentIds, int dossierId, Guid? subsetId)
	{
		DocumentIds = documentIds;
		DossierId = dossierId;
		SubsetId = subsetId;
		_errorOccurred = false;
	}

	/// <summary>
	/// Resets the ids and error flag before telling the parent to close. DossierId and SubsetId
	/// keep their values until the next SetData.
	/// </summary>
	private async void CloseCallBackInternal()
	{
		_errorOccurred = false;
		DocumentIds = new List<Guid>();
		await CloseCallBack.InvokeAsync();
	}
}
