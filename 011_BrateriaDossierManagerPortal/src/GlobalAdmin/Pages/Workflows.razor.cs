/*
 * Blazor page that shows one tenant's unpack, anonymize and export workflows and lets an admin
 * toggle the tenant's deduplicate-dossiers setting. After the first render it hooks
 * RefreshWorkflows to the shared dialog service's RefreshWorkflowsAsync event, loads the tenant,
 * then loads the workflow lists. Adding and removing workflows go through dialogs held by that
 * same dialog service. The page passes context to them by setting fields on the service just for
 * the duration of the open call. Dispose removes the event handler again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Enums;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Common.Crosscutting.Exceptions;
using System.Net;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;
public partial class Workflows : ComponentBase, IDisposable
{
	private List<AnonymizeWorkflowViewModel> _anonWorkflows = new();
	private List<ExportWorkflowViewModel> _exportWorkflows = new();
	private TenantViewModel? _tenant;
	private UnpackWorkflowViewModel? _unpackWorkflow;

	[Parameter] public Guid TenantId { get; set; }
	[Parameter] public Guid IdPTenantId { get; set; }
	[Inject] private NavigationManager NavigationManager { get; set; } = default!;
	[Inject] private ITenantService _tenantService { get; set; } = default!;
	[Inject] private DialogService _dialogService { get; set; } = default!;
	[Inject] protected ISettingService SettingService { get; set; } = default!;
	[Inject] private IJSRuntime JS { get; set; } = default!;
	public bool AddNewWorkflowToTenantDialogShown { get; set; }
	private bool _workflowsLoading { get; set; }
	private RenviRo? _toast { get; set; }

	private async Task RefreshTenant()
	{
		// An empty TenantId skips loading entirely. A 401 or 403 response shows a warning toast,
		// while other HTTP failures are caught without a message and leave _tenant unchanged.
		if (TenantId != Guid.Empty)
		{
			try
			{
				var tenant = await _tenantService.GetTenantById(TenantId);
				_tenant = tenant;
				StateHasChanged();
			}
			catch (HttpRequestException ex)
			{
				if (ex.StatusCode == HttpStatusCode.Unauthorized || ex.StatusCode == HttpStatusCode.Forbidden)
				{
					_toast?.ShowWarning("U heeft niet de juiste rechten om deze tenant op te halen.", "Onjuiste rechten.");
				}
			}
		}
	}

	private async Task SwitchDeduplicate(bool value)
	{
		// The tenant must already be loaded because the update uses its own IdP and tenant ids
		// rather than the route parameters.
		if (_tenant == null)
			throw new RequiredPropertyIsNullException(nameof(_tenant));

		await _tenantService.UpdateTenantDeduplicateDossiers(_tenant.IdpTenantId, _tenant.TenantId, value);
		// The tenant is reloaded so the page shows the value the server stored.
		await RefreshTenant();
	}
	private async Task RefreshWorkflows()
	{
		if (TenantId == Guid.Empty)
			throw new InvalidOperationException("TenantId is required!");

		// The three service calls run one after another while the loading flag is set.
		_workflowsLoading = true;

		var unpackFlow = await SettingService.GetUnpackWorkflowAsync();
		var anonFlows = await SettingService.GetAnonymizeWorkflowsAsync(TenantId);
		var exportFlows = await SettingService.GetExportWorkflowsAsync(TenantId);

		LoadWorkflows(anonFlows.ToList(), unpackFlow, exportFlows.ToList());

		_workflowsLoading = false;
		StateHasChanged();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// Subscribing here lets the dialog service trigger a reload of the lists; Dispose
			// undoes it.
			_dialogService.RefreshWorkflowsAsync += RefreshWorkflows;
			await RefreshTenant();
			await RefreshWorkflows();
			StateHasChanged();
		}
		await base.OnAfterRenderAsync(firstRender);
	}

	public void Dispose()
	{
		_dialogService.RefreshWorkflowsAsync -= RefreshWorkflows;
	}

	public void ShowAddNewWorkflowToTenantDialog(string workflowType)
	{
		if (_dialogService.AddNewWorkflowToTenantDialog is null)
			throw new InvalidOperationException("Ref to AddNewWorkflowToTenantDialog is required!");

		// TenantId is set only around the open call and cleared right after, so the dialog must
		// read it while AddNewWorkflowToTenant runs.
		_dialogService.TenantId = TenantId;
		_dialogService.AddNewWorkflowToTenantDialog.SetWorkflowType(workflowType);
		_dialogService.AddNewWorkflowToTenant(true);
		_dialogService.TenantId = null;

		AddNewWorkflowToTenantDialogShown = true;
	}

	public void LoadWorkflows(List<AnonymizeWorkflowViewModel> workflows, UnpackWorkflowViewModel unpackFlow, List<ExportWorkflowViewModel> exportWorkflows)
	{
		_anonWorkflows = workflows;
		// A null unpack workflow keeps the previously loaded one.
		if (unpackFlow != null)
		{
			_unpackWorkflow = unpackFlow;
		}
		_exportWorkflows = exportWorkflows;
	}

	private void OpenRemoveDialog(System.Guid workflowId, string workflowName, WorkflowTypes workflowType)
	{
		if (_dialogService.RemoveWorkflowDialog is null)
			throw new InvalidOperationException("Ref to RemoveWorkflowDialog is required!");

		_dialogService.WorkflowId = workflowId;
		_dialogService.WorkflowType = workflowType;
		_dialogService.RemoveWorkflow(true, workflowName);
		// Only WorkflowId is cleared afterwards; WorkflowType stays set on the service.
		_dialogService.WorkflowId = null;
	}

	private async Task CopyToClipboard(string text)
	{
		// Uses the browser Clipboard API through JS interop, and the toast appears only after the
		// write completes.
		await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
		_toast?.ShowSuccess("De Guid is gekopieerd.", "Gekopieerd");
	}
}
