/*
 * Code-behind for a dialog that adds a workflow of a chosen type to a tenant. The parent calls
 * LoadTenant and SetWorkflowType before showing it. AddWorkflow checks the form, then calls the
 * setting-service method that matches WorkflowType. On success it notifies the parent, closes the
 * dialog and shows a toast. Closing through CloseCallBackInternal clears all form state, so each
 * opening starts blank.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Enums;
using Brateria.DossierManager.Portal.Core.Extensions;
using Brateria.DossierManager.Portal.Core.Settings.Services;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;
public partial class AddNewWorkflowToTenantDialog : ComponentBase
{
    private Dialog? _dialog;
    private WorkflowModel _workflowModel = new();

    private bool _errorOccurred = false;
    private string? _customError;

    [Parameter]
    public string WorkflowType { get; set; } = "anonymize";

    [Parameter]
    [EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback CloseCallBack { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; } = default!;


    [Inject]
    private ISettingService _settingService { get; set; } = default!;

    private ComponentLibrary.Components.RenviRo.RenviRo? _toast { get; set; } = null;

    private Guid? _tenantId { get; set; }

    private readonly string _errorMessage = "An error occurred on the server while updating the tenant.";

    /// <summary>
    /// Uses WorkflowType as given, so the default gives "anonymize Workflow toevoegen aan tenant".
    /// </summary>
    public string DialogTitle => $"{WorkflowType} Workflow toevoegen aan tenant";
    private Guid? _selectedOption { get; set; }


    private async Task AddWorkflow()
    {
        // These three checks throw instead of showing a message. They require the dialog reference
        // to be bound, a name to be entered and LoadTenant to have been called.
        if (_dialog == null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (string.IsNullOrEmpty(_workflowModel.WorkflowName))
        {
            throw new InvalidOperationException("_workflowName is required!");
        }

        if (_tenantId == null)
        {
            throw new InvalidOperationException("TenantId is required!");
        }
        // Missing ids set an inline error and return before any service call, so the dialog stays
        // open for correction.
        if (!_workflowModel.WorkflowId.HasValue || !_workflowModel.ProjectId.HasValue || !_workflowModel.AccountId.HasValue)
        {
            _errorOccurred = true;
            _customError = "Niet alle velden zijn correct gevuld.";
            return;
        }

        try
        {
            // WorkflowType is compared with the enum descriptions. A value matching none of the
            // three creates nothing, but the steps after this chain still run.
            if (WorkflowType == WorkflowTypes.AnonymizeWorkflow.GetDescription())
            {
                await _settingService.CreateAnonymizeWorkflow(
                    _workflowModel.WorkflowName,
                    _workflowModel.ProjectId.Value,
                    _workflowModel.WorkflowId.Value,
                    _workflowModel.AccountId.Value,
                    _tenantId.Value);
            }
            else if (WorkflowType == WorkflowTypes.UnpackWorkflow.GetDescription())
            {
                // Unlike the other two types, the unpack workflow is created without the tenant
                // id.
                await _settingService.CreateUnpackWorkflow(
                    _workflowModel.WorkflowName,
                    _workflowModel.ProjectId.Value,
                    _workflowModel.WorkflowId.Value,
                    _workflowModel.AccountId.Value);
            }
            else if (WorkflowType == WorkflowTypes.ExportWorkflow.GetDescription())
            {
                await _settingService.CreateExportWorkflow(
                    _workflowModel.WorkflowName,
                    _workflowModel.ProjectId.Value,
                    _workflowModel.WorkflowId.Value,
                    _workflowModel.AccountId.Value,
                    _tenantId.Value);
            }

            // The parent is notified before the dialog closes, and the success toast comes last.
            // An exception from either call also lands in the catch below.
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();

            _toast?.ShowSuccess(
                $"De workflow is succesvol aan de tenant toegevoegd!",
                $"Workflow toegevoegd");
        }
        catch (Exception)
        {
            // On failure the dialog stays open with its fields intact. _customError is not set
            // here, so only the error toast describes the failure.
            _errorOccurred = true;

            _toast?.ShowError(
                $"Er is een fout opgetreden tijdens het aanmaken van de workflow, probeer het opnieuw!",
                $"Workflow aanmaken mislukt");
        }
    }

    /// <summary>
    /// Must run before the dialog is shown, because AddWorkflow and DialogTitle both read
    /// WorkflowType.
    /// </summary>
    public void SetWorkflowType(string workflowType)
    {
        WorkflowType = workflowType;
    }


    public void LoadTenant(Guid tenantId)
    {
        _tenantId = tenantId;
    }

    /// <summary>
    /// Also clears _tenantId, so LoadTenant must be called again before the next submit.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _errorOccurred = false;
        _tenantId = null;
        _selectedOption = null;
        _workflowModel = new();
        await CloseCallBack.InvokeAsync();
    }
}
