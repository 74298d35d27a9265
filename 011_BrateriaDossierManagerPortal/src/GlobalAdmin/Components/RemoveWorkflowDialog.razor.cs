/*
 * Confirms and carries out removal of a workflow from a tenant, for either of two workflow kinds.
 * LoadWorkflow stores the id, display name and kind. RemoveWorkflow picks the service call by
 * kind, then invokes OnSubmitCallBack, closes the dialog and shows a success toast. If any
 * exception occurs, it instead sets an error flag and shows an error toast. CloseCallBackInternal
 * clears the id, name and flag before forwarding to CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Enums;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
    public partial class RemoveWorkflowDialog : ComponentBase
    {
        [Parameter, EditorRequired]
        public bool? IsVisible { get; set; }

        [Parameter, EditorRequired]
        public EventCallback CloseCallBack { get; set; }

        [Parameter, EditorRequired]
        public EventCallback OnSubmitCallBack { get; set; }

        [Inject]
        protected ISettingService SettingService { get; set; } = null!;

        private Guid? _workflowId { get; set; }
        private WorkflowTypes? _workflowType { get; set; }
        /// <summary>
        /// Public, unlike the id and kind, and reset to an empty string rather than null on close.
        /// </summary>
        public string WorkflowName { get; set; } = "";

        private Dialog? _dialog;
        /// <summary>
        /// The null-conditional calls below skip the toasts when no toast reference is set.
        /// </summary>
        private RenviRo? _toast { get; set; }
        private bool _errorOccurred;

        /// <summary>
        /// All three preconditions throw outside the try, so they bypass the error toast and flag.
        /// </summary>
        private async Task RemoveWorkflow()
        {
            if (_dialog == null)
                throw new InvalidOperationException($"Ref to _dialog is required!");

            if (_workflowId == null)
                throw new InvalidOperationException($"DocumentId is required!");

            if (_workflowType == null)
                throw new InvalidOperationException($"WorkflowType is required!");

            try
            {
				// Only Anonymize and Export have a removal call. Any other value throws inside the
				// try and is reported like a service failure, so a workflow loaded with a
				// different kind leaves the dialog open with the error toast shown.
				switch (_workflowType)
				{
					case WorkflowTypes.Anonymize:
						await SettingService.RemoveAnonymizeWorkflow(_workflowId.Value);
                        break;
					case WorkflowTypes.Export:
						await SettingService.RemoveExportWorkflow(_workflowId.Value);
                        break;
					default:
						throw new InvalidOperationException("Unsupported workflow type");
				}

				await OnSubmitCallBack.InvokeAsync();
                await _dialog.Close();

                // The success toast appears only after both the callback and Close have completed.
                _toast?.ShowSuccess("De workflow is succesvol van de tenant verwijderd!", "Workflow verwijderd");
            }
            catch (Exception)
            {
                _errorOccurred = true;
                _toast?.ShowError("Er is een fout opgetreden tijdens het verwijderen van de workflow, probeer het opnieuw!", "Workflow verwijderen mislukt");
            }
		}

        /// <summary>
        /// Load the workflow details into the dialog.
        /// </summary>
        /// <param name="workflowId">ID of the workflow</param>
        /// <param name="workflowName">Name of the workflow</param>
        /// <param name="workflowType">Type of the workwflow</param>
        public void LoadWorkflow(Guid workflowId, string workflowName, WorkflowTypes workflowType)
        {
            _workflowId = workflowId;
            WorkflowName = workflowName;
            _workflowType = workflowType;
        }

        private async void CloseCallBackInternal()
        {
            // The workflow kind is left as loaded, and the next LoadWorkflow overwrites it.
            _errorOccurred = false;
            _workflowId = null;
            WorkflowName = "";

            await CloseCallBack.InvokeAsync();
        }
    }
}
