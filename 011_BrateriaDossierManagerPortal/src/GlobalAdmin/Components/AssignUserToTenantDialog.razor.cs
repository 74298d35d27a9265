/*
 * Dialog code-behind that adds an identity-provider user to a tenant with chosen role flags. The
 * caller runs LoadTenant first, which stores the tenant ids and fills the picker with users not
 * yet in that tenant. Selection and checkbox handlers set the fields that UpdateAssignedUsers
 * passes to the user service before it notifies the parent and closes. Closing clears this state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using System.Net;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
	public partial class AssignUserToTenantDialog
	{
		/// <summary>
		/// Maps each offered user's external id to its user name.
		/// </summary>
		private Dictionary<Guid, string> _options = new();
		private List<Guid> _selectedUserIds = new();
		
		private Dialog _dialog = null!;
		private bool _errorOccurred = false;
		private bool _isTenantAdministrator = false;
		private bool _isTenantCoordinator = false;
		private bool _isTenantHandler = false;
		private bool _isReadOnly = false;
		
		[Parameter, EditorRequired]
		public bool? IsVisible { get; set; }

		[Parameter, EditorRequired]
		public EventCallback CloseCallBack { get; set; }
		
		[Parameter, EditorRequired]
		public EventCallback OnSubmitCallBack { get; set; }
		
		[Inject]
		private ITenantService _tenantService { get; set; } = null!;
		[Inject]
		private IIdPTenantService _idpTenantService { get; set; } = null!;
		
		RenviRo? _toast { get; set; }
		
		[Inject]
		private IUserService _userService { get; set; } = null!;
		
		private Guid? _tenantId { get; set; } = null!;
		private Guid? _tenantAccountId { get; set; } = null!;
		private Guid? _selectedOption { get; set; } = null!;

		private async Task UpdateAssignedUsers()
		{
			// These checks sit outside the try, so a missing dialog ref or a call before
			// LoadTenant throws to the caller instead of showing the error toast.
			if (_dialog is null)
			{
				throw new InvalidOperationException("Ref to _dialog is required!");
			}

			if (!_tenantId.HasValue)
			{
				throw new InvalidOperationException("TenantId is required!");
			}

			// With no user picked, submitting does nothing and shows no message.
			if (!_selectedOption.HasValue)
			{
				return;
			}
			try
			{
				// The parent callback, close and success toast run only if CreateUser returns. Any
				// failure in these steps leaves the dialog open with _errorOccurred set.
				var user = await _userService.CreateUser(_selectedOption.Value, _tenantId.Value, _isTenantAdministrator, _isTenantCoordinator,
					_isTenantHandler, _isReadOnly);

				await OnSubmitCallBack.InvokeAsync();
				await _dialog.Close();
				_toast?.ShowSuccess("De gebruiker is succesvol aan de tenant toegekend!", "Gebruiker toegekend");
			}
			catch (Exception)
			{
				_errorOccurred = true;
				_toast?.ShowError("Er is een fout opgetreden tijdens het toekennen van de gebruiker, probeer het opnieuw!", "Gebruikers toekennen mislukt");
			}
		}

		private Task OnUserIdsChanged(List<Guid> ids)
		{
			_selectedUserIds = ids;

			// Only one user is assigned per submit: for ids [a, b] the option becomes a.
			if (ids.Count > 0)
			{
				var selectedUserId = ids.First();
				
				_selectedOption = selectedUserId;
			}
			else
			{
				_selectedOption = null;
			}

			return Task.CompletedTask;
		}
		
		public async Task<bool> LoadTenant(Guid tenantId, Guid idpTenantId)
		{
			_tenantId = tenantId;
			_tenantAccountId = idpTenantId;

			try
			{
				var tenantUsers = await _tenantService.GetUsersByTenantId(_tenantId.Value);
				var idpUsers = await _userService.GetAllUsers();
				
				// A user is offered only if no tenant user shares its ExternalUserId. Duplicate
				// ids would make ToDictionary throw, and the catch below does not handle that.
				_options = idpUsers
					.Where(u => tenantUsers.All(x => x.ExternalUserId != u.ExternalUserId))
					.ToDictionary(u => u.ExternalUserId, u => u.UserName);
				
				return true;
			}
			catch (HttpRequestException ex)
			{
				// Both branches return false, and only 401 and 403 also show a warning.
				if (ex.StatusCode == HttpStatusCode.Unauthorized ||
					ex.StatusCode == HttpStatusCode.Forbidden)
				{
					_toast?.ShowWarning("U heeft niet de juiste rechten om de gebruikers van deze tenant te wijzigen.", "Onjuiste rechten.");
					return false;
				}
					
				return false;
			}
		}

		private async void CloseCallBackInternal()
		{
			// Resets every field so a reopened dialog starts with no earlier selection, roles or
			// error.
			_errorOccurred = false;
			_tenantAccountId = null;
			_tenantId = null;
			_selectedOption = null;
			_isTenantAdministrator = false;
			_isTenantCoordinator = false;
			_isTenantHandler = false;
			_isReadOnly = false;
			_options.Clear();
			_selectedUserIds.Clear();
			
			await CloseCallBack.InvokeAsync();
		}

		/// <summary>
		/// The four role flags are independent and are passed to CreateUser unchanged.
		/// </summary>
		private void AdminCheckboxChanged(bool e)
		{
			_isTenantAdministrator = e;
		}

		private void CoordinatorCheckboxChanged(bool e)
		{
			_isTenantCoordinator = e;
		}

		private void HandlerCheckboxChanged(bool e)
		{
			_isTenantHandler = e;
		}

		private void ReaderCheckboxChanged(bool e)
		{
			_isReadOnly = e;
		}
	}
}
