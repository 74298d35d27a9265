/*
 * Blazor dialog for changing which users, and for some admin roles which groups, are assigned to a
 * dossier. A caller first awaits LoadDossier, which fetches the dossier, the tenant's users, the
 * owner and the signed-in user. It fills the option dictionaries, the selected id lists and the
 * display-name lists. The dialog renders these as badges and multi-selects, and selection changes
 * and badge clicks keep the id lists and name lists in step. Submitting sends the id lists to the
 * dossier service, and closing clears the user state before notifying the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaMultiSelect;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using System.Net;

namespace Brateria.DossierManager.Portal.Dossiers.Components
{
	public class AssignToUserDialog : ComponentBase
	{
		private Dialog? _dialog;
		private List<string> _nonOptions { get; set; } = new List<string>();
		/// <summary>
		/// User options keyed by login account id, with the user name as label. The dossier owner
		/// is left out, so the owner can never be picked or deselected.
		/// </summary>
		private Dictionary<Guid, string> _options = new Dictionary<Guid, string>();
		private bool? _inputIsValid = null;
		private bool _errorOccurred = false;
		/// <summary>
		/// Names shown as badges: the owner first when known, then the assigned users.
		/// OnValuesChanged and RemoveUser keep this in step with _selectedOptions.
		/// </summary>
		private List<string> _currentUsers = new List<string>();
		/// <summary>
		/// Ids that UpdateAssignedUsers sends to AssignToUsers.
		/// </summary>
		private List<Guid> _selectedOptions = new List<Guid>();
		private string _ownerName = string.Empty;
		/// <summary>
		/// Used with _ownerName to decide which badges are locked.
		/// </summary>
		private string _currentUsername = string.Empty;
		[Parameter, EditorRequired]
		public bool? IsVisible { get; set; }
		[Parameter, EditorRequired]
		public EventCallback CloseCallBack { get; set; }
		[Inject] private IDossierService _dossierService { get; set; } = default!;
		[Inject] private ISignedInUserCache _signedInUserCache { get; set; } = null!;
		/// <summary>
		/// Filled by the reference capture in BuildRenderTree and null before the first render, so
		/// every use goes through ?.
		/// </summary>
		private RenviRo? _toast { get; set; }
		[Inject] private ITenantService _tenantService { get; set; } = default!;
		[Inject] private IUserService _userService { get; set; } = default!;
		[Inject] private IGroupService _groupService { get; set; } = default!;
		[Inject] private ILogger<AssignToUserDialog> Logger { get; set; } = default!;
		/// <summary>
		/// Set by LoadDossier and cleared on close; UpdateAssignedUsers refuses to run without it.
		/// </summary>
		private int? _dossierId { get; set; }

		[Inject] private NavigationManager NavigationManager { get; set; } = default!;

		/// <summary>
		/// Names are rebuilt in dictionary order, not click order. The owner is never among the
		/// options, so it is put back in front. Example: options {A: ann, B: bob}, owner olga,
		/// values [B] gives [olga, bob].
		/// </summary>
		private void OnValuesChanged(List<Guid> values)
		{
			_selectedOptions = values;
			_currentUsers = _options.Where(o => _selectedOptions.Contains(o.Key)).Select(o => o.Value).ToList();
			if (!_currentUsers.Contains(_ownerName))
				_currentUsers.Insert(0, _ownerName);
			StateHasChanged();
		}

		// Group Selection
		private Dictionary<Guid, string> _groupOptions = new Dictionary<Guid, string>();
		private List<Guid> _selectedGroupOptions = new List<Guid>();
		private List<string> _currentGroups = new List<string>();
		/// <summary>
		/// True only once LoadGroups has finished; reset at the start of each LoadDossier.
		/// </summary>
		private bool _groupsLoaded = false;

		/// <summary>
		/// Same as OnValuesChanged but for groups, which have no fixed owner entry.
		/// </summary>
		private void OnGroupValuesChanged(List<Guid> values)
		{
			_selectedGroupOptions = values;
			_currentGroups = _groupOptions.Where(o => _selectedGroupOptions.Contains(o.Key)).Select(o => o.Value).ToList();
			StateHasChanged();
		}

		/// <summary>
		/// Submit handler for the dialog. Users are saved first, then groups. If either call
		/// throws, the dialog stays open, a toast is shown and _errorOccurred makes RenderBody show
		/// an alert. The dialog closes only after both calls succeed.
		/// </summary>
		private async Task UpdateAssignedUsers()
		{
			if (_dialog == null)
				throw new InvalidOperationException("Ref to _dialog is required!");
			if (_dossierId == null)
				throw new InvalidOperationException("DossierId is required!");
			_inputIsValid = true;
			try
			{
				await _dossierService.AssignToUsers(_dossierId.Value, _selectedOptions);
				// Groups are sent only when LoadGroups filled them for this dossier, so lists that
				// were never loaded are not written back.
				if (_groupsLoaded)
					await _dossierService.AssignToGroups(_dossierId.Value, _selectedGroupOptions);
				await _dialog.Close();
				_toast?.ShowSuccess("De gebruiker(s) van dit dossier zijn successvol aangepast!", "Gebruiker(s) aangepast");
				if (Logger.IsEnabled(LogLevel.Information))
					Logger.LogInformation("Users of dossier: {DossierId} have been updated.", _dossierId);
			}
			catch (Exception)
			{
				_errorOccurred = true;
				_toast?.ShowError("Er is een fout opgetreden tijdens het toekennen van de gebruiker, probeer het opnieuw!", "Gebruikers toekennen mislukt");
			}
		}

		/// <summary>
		/// Returns true only when everything loaded. It returns false with a toast when
		/// AssignedUsers or the signed-in user is missing, or on HTTP 401/403, and false with no
		/// toast for other HTTP errors. Other exceptions, including a missing dossier, propagate,
		/// as do failures of GetSignedInUser, which runs before the try.
		/// </summary>
		public async Task<bool> LoadDossier(int dossierId)
		{
			var signedInUser = await _userService.GetSignedInUser();
			try
			{
				_dossierId = dossierId;
				_groupsLoaded = false;
				var dossier = await _dossierService.GetDossierById(_dossierId.Value);

				if (dossier == null)
					throw new InvalidOperationException("Dossier is required!");
				if (dossier.AssignedUsers == null)
					throw new RequiredPropertyIsNullException(nameof(dossier.AssignedUsers));

				// Users
				var usersList = (await _tenantService.GetUsersByTenantId(dossier.ExternalTenantId)).ToList();

				var owner = await _userService.GetUserById(dossier.CreatedByExternalId);

				_currentUsers = new List<string>();
				// ToDictionary throws if the tenant list holds the same account id twice.
				_options = usersList.Where(u => u.UserLoginAccountId != owner?.UserLoginAccountId)
									.ToDictionary(u => u.UserLoginAccountId, u => u.UserName);


				if (owner != null)
				{
					_ownerName = owner.UserName;
					_currentUsers.Add(_ownerName);
				}

				if (signedInUser == null)
					throw new RequiredPropertyIsNullException(nameof(signedInUser));

				_currentUsername = signedInUser.UserName;

				// Assigned names are appended in tenant-list order. An assigned id not found among
				// the tenant's users is still selected but gets no badge.
				_currentUsers.AddRange(
					usersList
						.Where(x => dossier.AssignedUsers.Any(a => a.ExternalId == x.UserLoginAccountId))
						.Select(u => u.UserName)
						.ToList()
				);

				_selectedOptions = dossier.AssignedUsers.Select(u => u.ExternalId).ToList();

				// Groups - Load for Tenant Admin, Global Admin, and Coordinators
				if (signedInUser?.IsIdpTenantAdmin == true || signedInUser?.IsGlobalAdmin == true || signedInUser?.IsTenantCoordinator == true)
				{
					await LoadGroups(dossier);
				}

				return true;
			}
			catch (RequiredPropertyIsNullException)
			{
				_toast?.ShowError($"Er is een fout opgetreden tijdens het openen van de modal ververs de pagina.", $"Fout opgetreden.");
				return false;
			}
			catch (HttpRequestException ex)
			{
				if (ex.StatusCode == HttpStatusCode.Unauthorized || ex.StatusCode == HttpStatusCode.Forbidden)
				{
					_toast?.ShowWarning($"U heeft niet de juiste rechten om de gebruikers van dit dossier te wijzigen.", $"Onjuiste rechten.");
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// The tenant lookup supplies the IdpTenantId and TenantId that the group service calls
		/// need. The options cover all of the tenant's groups, and the badges show those linked to
		/// the dossier. The flag is set last, so an exception part way leaves it false.
		/// </summary>
		public async Task LoadGroups(DossierViewModel dossier)
		{
			var tenant = await _tenantService.GetTenantById(dossier.ExternalTenantId);
			var groupList = (await _groupService.GetAllGroupsForTenant(dossier.ExternalTenantId, tenant.IdpTenantId)).ToList();

			_currentGroups = new List<string>();
			var dossierGroups = await _groupService.GetAllGroupsForDossier(dossier.Id, tenant.TenantId);

			_groupOptions = groupList
				.ToDictionary(u => u.GroupId, u => u.GroupName);

			_currentGroups.AddRange(
				groupList.Where(x => dossierGroups.Any(a => a.ExternalGroupId == x.GroupId))
					.Select(u => u.GroupName)
					.ToList()
			);
			_selectedGroupOptions = dossierGroups.Select(u => u.ExternalGroupId).ToList();
			_groupsLoaded = true;
		}

		/// <summary>
		/// Runs from a badge click and does nothing unless the id was selected. The name is removed
		/// by value, so only its first occurrence goes.
		/// </summary>
		private void RemoveUser(Guid userId)
		{
			if (_selectedOptions.Remove(userId))
			{
				var name = _options[userId];
				_currentUsers.Remove(name);
				_options.TryAdd(userId, name);  // make sure the dictionary contains the entry
				_options[userId] = name; // ensure the value is what we expect
				StateHasChanged();
			}
		}

		private void RemoveGroup(Guid groupId)
		{
			if (_selectedGroupOptions.Remove(groupId))
			{
				var name = _groupOptions[groupId];
				_currentGroups.Remove(name);
				_groupOptions.TryAdd(groupId, name);  // make sure the dictionary contains the entry
				_groupOptions[groupId] = name; // ensure the value is what we expect
				StateHasChanged();
			}
		}

		/// <summary>
		/// Clears the user selection, options and flags so the next LoadDossier starts fresh. Group
		/// fields are not cleared here; LoadDossier resets _groupsLoaded and LoadGroups replaces
		/// the group lists.
		/// </summary>
		private async void CloseCallBackInternal()
		{
			_inputIsValid = null;
			_errorOccurred = false;
			_dossierId = null;
			_currentUsers.Clear();
			_selectedOptions.Clear();
			_options.Clear();
			await CloseCallBack.InvokeAsync();
		}

		/// <summary>
		/// Hand-built render tree. The sequence numbers are fixed literals that Blazor uses to diff
		/// renders, so they must stay constant per call site. Submit and close of the Dialog are
		/// wired to this component's handlers.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<Dialog>(0);
			builder.AddComponentParameter(1, "Title", "Gebruikers toekennen aan dossier");
			builder.AddComponentParameter(2, "OnSubmitCallBack", EventCallback.Factory.Create(this, UpdateAssignedUsers));
			builder.AddComponentParameter(3, "CloseCallBack", EventCallback.Factory.Create(this, CloseCallBackInternal));
			builder.AddComponentParameter(4, "IsVisible", IsVisible);
			builder.AddComponentParameter(5, "AllowBodyOverflow", true);
			builder.AddComponentParameter(6, "BodyTemplate", (RenderFragment)RenderBody);
			// Captures the Dialog instance after render, so that UpdateAssignedUsers can close it.
			builder.AddComponentReferenceCapture(7, value => _dialog = (Dialog)value);
			builder.CloseComponent();

			builder.OpenComponent<RenviRo>(8);
			builder.AddComponentReferenceCapture(9, value => _toast = (RenviRo)value);
			builder.CloseComponent();
		}

		/// <summary>
		/// Renders the user badges, the user multi-select, the role-gated group section and an
		/// optional error alert.
		/// </summary>
		private void RenderBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "ul");
			// The loop reuses sequence numbers 1–4 for each item, which the diff handles by
			// position.
			foreach (var user in _currentUsers)
			{
				builder.OpenElement(1, "li");
				builder.OpenComponent<BadgeComponent>(2);
				builder.AddComponentParameter(3, "Colour", "green");
				builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(badge => RenderUserBadge(badge, user)));
				builder.CloseComponent();
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.AddMarkupContent(5, "<label for=\"UserStatusKey\">Selecteer gebruikers:</label>\n");
			builder.OpenComponent<EvviviaMultiSelect>(6);
			builder.AddComponentParameter(7, "Options", _options);
			builder.AddComponentParameter(8, "SelectedValues", _selectedOptions);
			builder.AddComponentParameter(9, "SelectedValuesChanged", EventCallback.Factory.Create<List<Guid>>(this, OnValuesChanged));
			builder.AddComponentParameter(10, "AllowMultiple", true);
			builder.CloseComponent();

			// The group section renders only for the listed roles; its content does not use the
			// authentication state.
			builder.OpenComponent<AuthorizeView>(11);
			builder.AddComponentParameter(12, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
			builder.AddComponentParameter(13, "ChildContent", (RenderFragment<AuthenticationState>)(context => RenderGroups));
			builder.CloseComponent();

			if (_errorOccurred)
			{
				builder.AddMarkupContent(14, "<div class=\"alert alert-danger mt-3\" role=\"alert\">An error occurred on the server while updating the dossier.</div>");
			}
		}

		private void RenderUserBadge(RenderTreeBuilder builder, string user)
		{
			// The owner and the signed-in user get a lock icon and no click handler, so neither
			// can be removed through the badges.
			if (user == _ownerName || user == _currentUsername)
			{
				builder.AddMarkupContent(0, "<i class=\"bi bi-lock\"></i> ");
				builder.OpenElement(1, "span");
				builder.AddAttribute(2, "class", "lower");
				builder.AddContent(3, user);
				builder.CloseElement();
				return;
			}

			builder.OpenElement(4, "span");
			// Maps the clicked name back to an id using the first option with that label, so two
			// users with the same name resolve to the same id.
			builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUser(_options.FirstOrDefault(o => o.Value == user).Key)));
			builder.AddAttribute(6, "class", "user-badge");
			builder.OpenElement(7, "span");
			builder.AddAttribute(8, "class", "lower");
			builder.AddContent(9, user);
			builder.CloseElement();
			builder.AddMarkupContent(10, "\n<i class=\"bi bi-x-circle x-circle\"></i>\n<i class=\"bi bi-x-circle-fill x-circle-fill\"></i>");
			builder.CloseElement();
		}

		/// <summary>
		/// Mirrors the user part of RenderBody for groups, with no locked entries.
		/// </summary>
		private void RenderGroups(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "ul");
			foreach (var group in _currentGroups)
			{
				builder.OpenElement(1, "li");
				builder.OpenComponent<BadgeComponent>(2);
				builder.AddComponentParameter(3, "Colour", "green");
				builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(badge => RenderGroupBadge(badge, group)));
				builder.CloseComponent();
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.AddMarkupContent(5, "<label for=\"UserStatusKey\">Selecteer Groepen:</label>\n");
			builder.OpenComponent<EvviviaMultiSelect>(6);
			builder.AddComponentParameter(7, "Options", _groupOptions);
			builder.AddComponentParameter(8, "SelectedValues", _selectedGroupOptions);
			builder.AddComponentParameter(9, "SelectedValuesChanged", EventCallback.Factory.Create<List<Guid>>(this, OnGroupValuesChanged));
			builder.AddComponentParameter(10, "AllowMultiple", true);
			builder.CloseComponent();
		}

		/// <summary>
		/// Every group badge is removable; a click maps the name back to the first group id with
		/// that label.
		/// </summary>
		private void RenderGroupBadge(RenderTreeBuilder builder, string group)
		{
			builder.OpenElement(0, "span");
			builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveGroup(_groupOptions.FirstOrDefault(o => o.Value == group).Key)));
			builder.AddAttribute(2, "class", "user-badge");
			builder.OpenElement(3, "span");
			builder.AddAttribute(4, "class", "lower");
			builder.AddContent(5, group);
			builder.CloseElement();
			builder.AddMarkupContent(6, "\n<i class=\"bi bi-x-circle x-circle\"></i>\n<i class=\"bi bi-x-circle-fill x-circle-fill\"></i>");
			builder.CloseElement();
		}
	}
}
