using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Core.Users.Services;
using System;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.TenantAdmin.Components
{
    public partial class SetGroupRolesDialog : ComponentBase
    {
        private Dialog? _dialog;

        /// <summary>
        /// Passed straight through to Dialog, which controls whether the dialog is shown.
        /// </summary>
        [Parameter] [EditorRequired] public bool? IsVisible { get; set; }

        /// <summary>
        /// Callback for closing the dialog
        /// </summary>
        [Parameter] [EditorRequired] public EventCallback CloseCallBack { get; set; }

        /// <summary>
        /// Callback for when the dialog has submitted successfully
        /// </summary>
        [Parameter] [EditorRequired] public EventCallback OnSubmitCallBack { get; set; }

        /// <summary>
        /// Service for updating the group
        /// </summary>
        [Inject] protected IGroupService GroupService { get; set; } = default!;

        /// <summary>
        /// The id of the group to update
        /// </summary>
        private Guid? _groupId { get; set; } = null;

        private bool _errorOccurred = false;

        private bool _isTenantAdministrator = false;
        private bool _isTenantCoordinator = false;
        private bool _isTenantHandler = false;
        private bool _isReadOnly = false;

        /// <summary>
        /// Updates the group roles
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>

        private async Task UpdateRoles()
        {
            // The dialog reference is set by @ref only after the first render, so a submit before
            // that has nothing to close.
            if (_dialog is null)
            {
                throw new InvalidOperationException($"Ref to {nameof(_dialog)} is required!");
            }
            // LoadGroup must run before submit; closing clears the id, so a stale dialog cannot
            // save to the previous group.
            if (!_groupId.HasValue)
            {
                throw new InvalidOperationException($"DocumentId is required!");
            }

            try
            {

                // The four flags are sent as a full set, so any role left unchecked is sent as
                // false for the group.
                await GroupService.UpdateGroupRoles(
                    _groupId.Value,
                    _isTenantAdministrator,
                    _isTenantCoordinator,
                    _isTenantHandler,
                    _isReadOnly
                    );

                // The caller is notified before the dialog closes, and only after the update call
                // returns without throwing.
                await OnSubmitCallBack.InvokeAsync();
                await _dialog.Close();
            }
            catch (Exception)
            {
                // Any exception from the update or the callbacks is swallowed; the dialog stays
                // open showing the error so the user can retry.
                _errorOccurred = true;
            }
        }

        /// <summary>
        /// Loads the group roles.
        /// </summary>
        public void LoadGroup(Guid groupId,
            bool isTenantAdministrator,
            bool IsTenantCoordinator,
            bool IsTenantHandler,
            bool IsReadOnly)
        {
            // The checkboxes start from these values, so the caller must pass the group's current
            // roles.
            _groupId = groupId;
            _isTenantAdministrator = isTenantAdministrator;
            _isTenantCoordinator = IsTenantCoordinator;
            _isTenantHandler = IsTenantHandler;
            _isReadOnly = IsReadOnly;
        }

        /// <summary>
        /// Handles an internal close callback
        /// </summary>

        private async void CloseCallBackInternal()
        {
            // Closing resets the error banner so it does not reappear when the dialog is reopened
            // for another group.
            _errorOccurred = false;
            _groupId = null;

            await CloseCallBack.InvokeAsync();
        }

        /// <summary>
        /// Handles changes when the is Tenant administrator is altered
        /// </summary>

        private void AdminCheckboxChanged(bool e)
        {
            _isTenantAdministrator = e;
        }

        /// <summary>
        /// Handles changes when the is tenant coordinator is altered
        /// </summary>

        private void CoordinatorCheckboxChanged(bool e)
        {
            _isTenantCoordinator = e;
        }

        /// <summary>
        /// Handles changes when the is tenant handler is altered
        /// </summary>

        private void HandlerCheckboxChanged(bool e)
        {
            _isTenantHandler = e;
        }

        /// <summary>
        /// Handles changes when the is read only is altered
        /// </summary>
        private void ReaderCheckboxChanged(bool e)
        {
            _isReadOnly = e;
        }
    }
}
