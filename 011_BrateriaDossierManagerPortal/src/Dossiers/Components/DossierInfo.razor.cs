/*
 * Shows a summary panel for one dossier and opens the dialogs that edit it. After the first
 * render, RefreshDossier loads the dossier and its anonymize workflow name, and from then on it
 * also runs whenever the shared DialogService raises RefreshDossierAsync. BuildRenderTree draws
 * nothing until a dossier has loaded, then builds a header, actions, a details table and a users
 * and delete section by hand. Each editable part sits inside an AuthorizeView: coordinators get a
 * clickable version and other users a read-only one. Each Show*Dialog method puts DossierId on the
 * DialogService for the length of one dialog call and then clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Extensions;

namespace Brateria.DossierManager.Portal.Dossiers.Components
{
    public partial class DossierInfo: ComponentBase, IDisposable
    {
        /// <summary>
        /// Checked against the loaded dossier's Id in OnParametersSetAsync. A value of 0 makes
        /// RefreshDossier skip the fetch.
        /// </summary>
        [Parameter, EditorRequired] public int DossierId { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IDossierService _dossierService { get; set; } = default!;
        [Inject] private ISettingService _settingService { get; set; } = default!;
        [Inject] private DialogService _dialogService { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        /// <summary>
        /// Raised with DossierId when the export button is clicked, so the parent component opens
        /// the export dialog.
        /// </summary>
        [Parameter] public EventCallback<int> ShowCreateExportDialogCallBack { get; set; }

        /// <summary>
        /// Scope attribute added to every element so the component's scoped CSS rules match. The
        /// raw markup strings below repeat the same literal, so both must change together.
        /// </summary>
        private const string CssScope = "b-t5788r30jv";
        /// <summary>
        /// AuthorizeView treats a comma-separated Roles value as "any of these", so a user in
        /// either role passes.
        /// </summary>
        private const string CoordinatorRoles = "IsTenantAdministrator, IsTenantCoordinator";
        /// <summary>
        /// Also admits handlers, so it gates only the export button. Every other editable element
        /// uses CoordinatorRoles.
        /// </summary>
        private const string HandlerRoles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator";

		/// <summary>
		/// Stays null until the first successful load. BuildRenderTree renders nothing while it is
		/// null, and OnParametersSetAsync ignores parameter changes until it is set.
		/// </summary>
		DossierViewModel _dossier = default!;
		/// <summary>
		/// Null when the settings service returns no workflow. In that case the "proces" row is
		/// left out of the details table.
		/// </summary>
		string _workflowName = default!;

		protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The initial load runs only after the first render, so the first pass draws an empty
            // component.
            if (firstRender)
            {
                await RefreshDossier();

				// Subscribed after the first load, so dialogs that raise RefreshDossierAsync make
				// this panel fetch the dossier again. Dispose removes the handler.
				_dialogService.RefreshDossierAsync += RefreshDossier;
				await JSRuntime.InvokeVoidAsync("refreshTooltips");
			}
		}

		/// <summary>
		/// Unsubscribes from the shared DialogService. Without this, the service would keep calling
		/// RefreshDossier on a component that is gone. If the first render never happened, removing
		/// the handler does nothing.
		/// </summary>
		public void Dispose()
		{
			_dialogService.RefreshDossierAsync -= RefreshDossier;
		}

        /// <summary>
        /// The navigation stays alive from one dossier to the next, so a new DossierId loads that
        /// dossier once the first one is shown.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Acts only once a dossier is loaded and the Id differs. When _dossier is still null,
            // the first load is left to OnAfterRenderAsync.
            if (_dossier is not null && _dossier.Id != DossierId)
                await RefreshDossier();
        }

        /// <summary>
        /// Fetches the dossier, then looks up its workflow using the dossier's ExternalTenantId, so
        /// the two calls must run in this order. If DossierId is 0, nothing is fetched and any
        /// earlier _dossier stays in place, but the component still re-renders.
        /// </summary>
        async Task RefreshDossier()
        {
            try
            {
                if (DossierId != 0)
                {
                    _dossier = await _dossierService.GetDossierById(DossierId);
                    // The null-forgiving operators assume GetDossierById returned a dossier with a
                    // tenant id.
                    var selectedWorkflow = await _settingService.GetAnonymizeWorkflowByDossierId(DossierId, _dossier!.ExternalTenantId!);
                    _workflowName = selectedWorkflow?.Name!;
                }

                // Needed because this method also runs from OnAfterRenderAsync and from the
                // DialogService event, and neither of those re-renders the component by itself.
                StateHasChanged();
			}
            catch(HttpRequestException exc)
            {
				// A 500 is treated as a missing or forbidden file. Any other HTTP status sends the user to the base URI
				// without a toast. Exceptions other than HttpRequestException are not caught here.
				if (exc.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
					_toastService?.OpenWarningToast("Het dossier wat u probeert te bezoeken bestaat niet of u heeft niet de juiste rechten om deze te bezoeken.", "Dossier niet beschikbaar.");
					// Waits one second so the warning toast can appear before the page changes.
					await Task.Delay(1000);
					// forceLoad is false, so the route changes inside the running app without a
					// full page reload.
					_navigationManager.NavigateTo(_navigationManager.BaseUri + "unauthorized", false);
					return;
				}
				// Reached for any HttpRequestException whose StatusCode is not 500, including one
				// with no status code.
				_navigationManager.NavigateTo(_navigationManager.BaseUri, false);
			}
        }

		/// <summary>
		/// Requires the dialog component to be registered on the DialogService. The same pattern is
		/// repeated by the other Show*Dialog methods.
		/// </summary>
		async Task ShowEditDossierNameDialog()
		{
			if (_dialogService.EditDossierNameDialog is null)
			{
				throw new InvalidOperationException("Ref to _editDossierNameDialog is required!");
			}

			// DossierId is shared state on the DialogService. It is set just before the dialog
			// call so the dialog knows which dossier it is editing.
			_dialogService.DossierId = DossierId;
			await _dialogService.EditDossierName(true);
			// Cleared after the awaited dialog call returns, so a later dialog opened from
			// elsewhere does not pick up this dossier.
			_dialogService.DossierId = null;
		}
		async Task ShowAssignToUserDialog()
        {
            if (_dialogService.AssignToUserDialog is null)
            {
                throw new InvalidOperationException("Ref to _assignToUserDialog is required!");
            }

            _dialogService.DossierId = DossierId;
			await _dialogService.AssignToUser(true);
            _dialogService.DossierId = null;
        }

        /// <summary>
        /// Public, unlike the other dialog openers, but it follows the same set, await, clear
        /// sequence on DialogService.DossierId.
        /// </summary>
        public async Task ShowConfirmDeleteDossierDialog()
		{
			if (_dialogService.ConfirmDeleteDossierDialog is null)
			{
				throw new InvalidOperationException($"Ref to {nameof(_dialogService.ConfirmDeleteDossierDialog)} is required!");
			}

			_dialogService.DossierId = DossierId;
			await _dialogService.ConfirmDeleteDossier(true);
			_dialogService.DossierId = null;
		}

		async Task ShowEditApplicantNameDialog()
		{
			if (_dialogService.EditApplicantNameDialog is null)
			{
				throw new InvalidOperationException("Ref to _editApplicantNameDialog is required!");
			}

			_dialogService.DossierId = DossierId;
			await _dialogService.EditApplicantName(true);
			_dialogService.DossierId = null;
		}
		
		async Task ShowEditDeadlineDialog()
		{
			if (_dialogService.EditDeadlineDialog is null)
			{
				throw new InvalidOperationException("Ref to _editDeadlineDialog is required!");
			}

			_dialogService.DossierId = DossierId;
			await _dialogService.EditDeadline(true);
			_dialogService.DossierId = null;
		}


        async Task ShowEditUserStatusDialog()
        {
            if (_dialogService.EditDeadlineDialog is null)
            {
                throw new InvalidOperationException("Ref to _editDeadlineDialog is required!");
            }

            _dialogService.DossierId = DossierId;
             await _dialogService.EditUserStatus(true);
            _dialogService.DossierId = null;
        }

        /// <summary>
        /// Hands the export off to the parent through the callback instead of using the
        /// DialogService. If no callback is bound, the invoke does nothing.
        /// </summary>
        async Task ShowCreateExportDialog()
        {
			await ShowCreateExportDialogCallBack.InvokeAsync(DossierId);
		}

        /// <summary>
        /// Builds the markup by hand. Each sequence number identifies a fixed position in the code,
        /// and Blazor's diffing compares frames by these numbers, so they must stay constant and
        /// increase within each builder. Gaps in the numbering do no harm.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Prevents null dereferences in the render helpers before the first load finishes, or
            // when DossierId is 0.
            if (_dossier == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dossier-info px-3");
            // The two-argument AddAttribute overload adds a boolean attribute, which renders as a
            // bare scope attribute.
            builder.AddAttribute(2, CssScope);

            RenderHeader(builder);
            RenderActions(builder);
            RenderDetails(builder);
            RenderUsersAndDelete(builder);

            builder.CloseElement();
        }

        /// <summary>
        /// Uses three consecutive sequence numbers. For example, a caller passing 8 writes frames
        /// 8, 9 and 10, so its next frame must start at 11 or later. Bootstrap reads these data
        /// attributes once the page's refreshTooltips script runs.
        /// </summary>
        private static void AddTooltip(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.AddAttribute(sequence, "data-bs-toggle", "tooltip");
            builder.AddAttribute(sequence + 1, "data-bs-placement", "top");
            builder.AddAttribute(sequence + 2, "data-bs-title", title);
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mb-4 text-center");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "id");
            AddTooltip(builder, 8, "Uniek ID-nummer van het dossier");
            builder.AddAttribute(11, CssScope);
            builder.AddContent(12, "# ");
            // The D5 format pads the Id with zeros to five digits, so 42 shows as "00042".
            builder.AddContent(13, $"{_dossier.Id:D5}");
            builder.CloseElement();

            // Coordinators get the name as a button that opens the rename dialog, and everyone
            // else gets plain text. The fragment ignores its AuthenticationState argument.
            builder.OpenComponent<AuthorizeView>(15);
            builder.AddComponentParameter(16, "Roles", CoordinatorRoles);
            builder.AddComponentParameter(17, "Authorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(18, "h4");
                inner.AddAttribute(19, "class", "text-primary word-break m-0");
                inner.AddAttribute(20, CssScope);
                inner.OpenElement(21, "button");
                inner.AddAttribute(22, "type", "button");
                inner.AddAttribute(23, "class", "evvivia-title-button");
                // EventCallback.Factory.Create with this as the receiver makes the component
                // re-render after the dialog task completes.
                inner.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowEditDossierNameDialog));
                AddTooltip(inner, 25, "Pas de omschrijving aan");
                inner.AddAttribute(28, CssScope);
                inner.AddContent(29, _dossier.DossierName);
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.AddComponentParameter(30, "NotAuthorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(31, "h4");
                inner.AddAttribute(32, "class", "text-primary word-break");
                inner.AddAttribute(33, CssScope);
                inner.AddContent(34, _dossier.DossierName);
                inner.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the user status, which is editable for coordinators, and below it an export button
        /// for administrators, handlers and coordinators.
        /// </summary>
        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "my-4 text-center");
            builder.AddAttribute(38, CssScope);

            builder.OpenComponent<AuthorizeView>(39);
            builder.AddComponentParameter(40, "Roles", CoordinatorRoles);
            // Method-group fragments keep their own sequence numbers (42 to 53 and 55 to 57).
            // These are scoped to the inner builder, so they do not clash with the outer numbers.
            builder.AddComponentParameter(41, "Authorized", new RenderFragment<AuthenticationState>(context => RenderUserStatusEditable));
            builder.AddComponentParameter(54, "NotAuthorized", new RenderFragment<AuthenticationState>(context => RenderUserStatusReadOnly));
            builder.CloseComponent();

            // Adds a literal space between the two AuthorizeView outputs.
            builder.AddMarkupContent(58, " ");

            builder.OpenComponent<AuthorizeView>(59);
            builder.AddComponentParameter(60, "Roles", HandlerRoles);
            builder.AddComponentParameter(61, "Authorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(62, "div");
                inner.AddAttribute(63, "class", "text-center mt-3");
                inner.AddAttribute(64, CssScope);
                inner.OpenComponent<ComponentLibrary.Components.EvviviaButton.EvviviaButton>(65);
                inner.AddComponentParameter(66, "Type", ComponentLibrary.Styles.Type.Outline);
                inner.AddComponentParameter(67, "Colour", Colour.Primary);
                inner.AddComponentParameter(68, "OnButtonClick", EventCallback.Factory.Create(this, ShowCreateExportDialog));
                inner.AddComponentParameter(69, "ButtonText", "Exporteer dossier");
                inner.AddComponentParameter(70, "Icon", "bi-download me-2");
                inner.AddComponentParameter(71, "ToolTip", "Creëer export van dossier.");
                inner.CloseComponent();
                inner.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Clicking the whole status block opens the user status dialog, and the pencil icon marks
        /// it as editable.
        /// </summary>
        private void RenderUserStatusEditable(RenderTreeBuilder inner)
        {
            inner.OpenElement(42, "div");
            inner.AddAttribute(43, "class", "user-status text-center");
            inner.AddAttribute(44, "role", "button");
            inner.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowEditUserStatusDialog));
            AddTooltip(inner, 46, "Wijzig de status");
            inner.AddAttribute(49, CssScope);
            inner.OpenElement(50, "span");
            inner.AddAttribute(51, CssScope);
            inner.AddContent(52, _dossier.UserStatus.Value);
            inner.CloseElement();
            // Raw markup bypasses CssScope, so the scope attribute is written into the string by
            // hand.
            inner.AddMarkupContent(53, " <i class=\"bi bi-pencil\" b-t5788r30jv></i>");
            inner.CloseElement();
        }

        /// <summary>
        /// Read-only variant without a click handler or tooltip. It also skips the CssScope
        /// attribute, so scoped styles may not reach this div.
        /// </summary>
        private void RenderUserStatusReadOnly(RenderTreeBuilder inner)
        {
            inner.OpenElement(55, "div");
            inner.AddAttribute(56, "class", "user-status text-center");
            inner.AddContent(57, _dossier.UserStatus.Value);
            inner.CloseElement();
        }

        /// <summary>
        /// Builds a two-column table with these rows: created date, deadline (editable by
        /// coordinators), an optional status end date, applicant (editable by coordinators), and an
        /// optional workflow name.
        /// </summary>
        private void RenderDetails(RenderTreeBuilder builder)
        {
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, CssScope);
            builder.OpenElement(75, "table");
            builder.AddAttribute(76, "class", "details");
            builder.AddAttribute(77, CssScope);

            builder.OpenElement(78, "tr");
            builder.AddAttribute(79, CssScope);
            builder.AddMarkupContent(80, "<td b-t5788r30jv>aangemaakt</td>");
            builder.OpenElement(81, "td");
            builder.AddAttribute(82, CssScope);
            builder.AddContent(83, _dossier.CreatedAt.ToDisplayDateString());
            builder.CloseElement();
            builder.CloseElement();

            // Both branches render a full row, so the table keeps the same row layout whatever the
            // role, and only the click handler and tooltip differ.
            builder.OpenComponent<AuthorizeView>(85);
            builder.AddComponentParameter(86, "Roles", CoordinatorRoles);
            builder.AddComponentParameter(87, "Authorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(88, "tr");
                inner.AddAttribute(89, "role", "button");
                inner.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowEditDeadlineDialog));
                inner.AddAttribute(91, CssScope);
                inner.AddMarkupContent(92, "<td b-t5788r30jv>verloopt</td>");
                inner.OpenElement(93, "td");
                AddTooltip(inner, 94, "Wijzig verloopdatum.");
                inner.AddAttribute(97, CssScope);
                inner.OpenElement(98, "span");
                inner.AddAttribute(99, CssScope);
                inner.AddContent(100, _dossier.Deadline.ToDisplayDateString());
                inner.CloseElement();
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.AddComponentParameter(101, "NotAuthorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(102, "tr");
                inner.AddAttribute(103, CssScope);
                inner.AddMarkupContent(104, "<td b-t5788r30jv>verloopt</td>");
                inner.OpenElement(105, "td");
                inner.AddAttribute(106, CssScope);
                inner.AddContent(107, _dossier.Deadline.ToDisplayDateString());
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.CloseComponent();

            // This row appears only when the status has an end date. Its label is the status in
            // lowercase followed by " tot", so a status of "Pending" shows as "pending tot".
            if (_dossier.UserStatusEndDate.HasValue)
            {
                builder.OpenElement(108, "tr");
                builder.AddAttribute(109, CssScope);
                builder.OpenElement(110, "td");
                builder.AddAttribute(111, CssScope);
                builder.AddContent(112, _dossier.UserStatus.Value.ToLowerInvariant());
                builder.AddContent(113, " tot");
                builder.CloseElement();
                builder.OpenElement(115, "td");
                builder.AddAttribute(116, CssScope);
                builder.OpenElement(117, "span");
                builder.AddAttribute(118, CssScope);
                builder.AddContent(119, _dossier.UserStatusEndDate.Value.ToDisplayDateString());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<AuthorizeView>(120);
            builder.AddComponentParameter(121, "Roles", CoordinatorRoles);
            builder.AddComponentParameter(122, "Authorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(123, "tr");
                inner.AddAttribute(124, "role", "button");
                inner.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowEditApplicantNameDialog));
                inner.AddAttribute(126, CssScope);
                inner.AddMarkupContent(127, "<td b-t5788r30jv>verzoeker</td>");
                inner.OpenElement(128, "td");
                inner.AddAttribute(129, "class", "word-break");
                AddTooltip(inner, 130, "Wijzig naam verzoeker.");
                inner.AddAttribute(133, CssScope);
                inner.OpenElement(134, "span");
                inner.AddAttribute(135, CssScope);
                inner.AddContent(136, _dossier.ApplicantName);
                inner.CloseElement();
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.AddComponentParameter(137, "NotAuthorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(138, "tr");
                inner.AddAttribute(139, CssScope);
                inner.AddMarkupContent(140, "<td b-t5788r30jv>verzoeker</td>");
                inner.OpenElement(141, "td");
                inner.AddAttribute(142, CssScope);
                inner.AddContent(143, _dossier.ApplicantName);
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.CloseComponent();

            // Depends on RefreshDossier leaving _workflowName null when the settings lookup
            // returned no workflow.
            if (_workflowName != null)
            {
                builder.OpenElement(144, "tr");
                builder.AddAttribute(145, CssScope);
                builder.AddMarkupContent(146, "<td b-t5788r30jv>proces</td>");
                builder.OpenElement(147, "td");
                builder.AddAttribute(148, CssScope);
                builder.OpenElement(149, "span");
                builder.AddAttribute(150, "class", "word-cut");
                // The full name also goes into the tooltip, because the word-cut class on this
                // span may shorten the visible text.
                AddTooltip(builder, 151, _workflowName);
                builder.AddAttribute(154, CssScope);
                builder.AddContent(155, _workflowName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the user count, clickable for coordinators to open the assignment dialog, and a
        /// delete button shown only to coordinators.
        /// </summary>
        private void RenderUsersAndDelete(RenderTreeBuilder builder)
        {
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "mt-3 text-center");
            builder.AddAttribute(159, CssScope);

            builder.OpenComponent<AuthorizeView>(160);
            builder.AddComponentParameter(161, "Roles", CoordinatorRoles);
            builder.AddComponentParameter(162, "Authorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(163, "div");
                inner.AddAttribute(164, "class", "text-center");
                inner.AddAttribute(165, CssScope);
                inner.OpenElement(166, "div");
                inner.AddAttribute(167, "class", "users text-center");
                inner.AddAttribute(168, "role", "button");
                inner.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAssignToUserDialog));
                AddTooltip(inner, 170, "Toon & wijzig gebruikers");
                inner.AddAttribute(173, CssScope);
                inner.AddMarkupContent(174, "<i class=\"bi bi-person-circle\" b-t5788r30jv></i> ");
                inner.OpenElement(175, "span");
                inner.AddAttribute(176, CssScope);
                // The displayed count is one more than the number of entries in AssignedUsers. For
                // example, two assigned users shows "3 gebruiker(s)".
                inner.AddContent(177, _dossier.AssignedUsers.Count() + 1);
                inner.AddContent(178, " gebruiker(s)");
                inner.CloseElement();
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.AddComponentParameter(179, "NotAuthorized", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(180, "div");
                inner.AddAttribute(181, "class", "text-center");
                inner.AddAttribute(182, CssScope);
                inner.OpenElement(183, "div");
                inner.AddAttribute(184, "class", "users text-center");
                inner.AddAttribute(185, CssScope);
                inner.AddMarkupContent(186, "<i class=\"bi bi-person-circle\" b-t5788r30jv></i> ");
                inner.OpenElement(187, "span");
                inner.AddAttribute(188, CssScope);
                inner.AddContent(189, _dossier.AssignedUsers.Count() + 1);
                inner.AddContent(190, " gebruiker(s)");
                inner.CloseElement();
                inner.CloseElement();
                inner.CloseElement();
            }));
            builder.CloseComponent();

            // Uses ChildContent instead of Authorized and NotAuthorized, so the delete button
            // renders only for coordinators, and nothing replaces it for other users.
            builder.OpenComponent<AuthorizeView>(192);
            builder.AddComponentParameter(193, "Roles", CoordinatorRoles);
            builder.AddComponentParameter(194, "ChildContent", new RenderFragment<AuthenticationState>(context => inner =>
            {
                inner.OpenElement(195, "div");
                inner.AddAttribute(196, "class", "my-4 text-center");
                inner.AddAttribute(197, CssScope);
                inner.OpenComponent<ComponentLibrary.Components.EvviviaButton.EvviviaButton>(198);
                inner.AddComponentParameter(199, "Colour", Colour.Danger);
                // The click opens a confirmation dialog through the DialogService and does not
                // delete directly.
                inner.AddComponentParameter(200, "OnButtonClick", EventCallback.Factory.Create(this, ShowConfirmDeleteDossierDialog));
                inner.AddComponentParameter(201, "ButtonText", "Verwijder dossier");
                inner.AddComponentParameter(202, "Icon", "bi bi-trash-fill");
                inner.AddComponentParameter(203, "ToolTip", "Verwijder dossier");
                inner.CloseComponent();
                inner.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
	}
}
