/*
 * Edits the four tenant role flags of one user. LoadUser seeds the user id and the current flag
 * values. The four checkbox handlers then each overwrite one flag, and UpdateRoles sends all four
 * together to the user service. On success it invokes OnSubmitCallBack, logs the edit at
 * Information level and closes the dialog. If any exception occurs, it sets an error flag and
 * stays open. CloseCallBackInternal clears the id and error flag before forwarding to
 * CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Common.Components.Dialog;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
    public partial class SetUserRolesDialog : ComponentBase
    {
        [Parameter, EditorRequired]
        public bool? IsVisible { get; set; }

        [Parameter, EditorRequired]
        public EventCallback CloseCallBack { get; set; }

        [Parameter, EditorRequired]
        public EventCallback OnSubmitCallBack { get; set; }

        [Inject]
        protected IUserService UserService { get; set; } = null!;

        [Inject]
        private ILogger<SetUserRolesDialog> Logger { get; set; } = null!;

        private Guid? _userId { get; set; }
        private Dialog? _dialog;
        private bool _errorOccurred;
		/// <summary>
		/// Each flag is set independently, and nothing here stops several roles, or none, being
		/// sent together.
		/// </summary>
		private bool _isTenantAdministrator;
		private bool _isTenantCoordinator;
		private bool _isTenantHandler;
		private bool _isReadOnly;

		/// <summary>
		/// A missing dialog reference or an unloaded user throws before the service call instead of
		/// setting the error flag.
		/// </summary>
		private async Task UpdateRoles()
        {
            if (_dialog == null)
                throw new InvalidOperationException($"Ref to _dialog is required!");

            if (_userId == null)
                throw new InvalidOperationException($"DocumentId is required!");

            try
            {
                await UserService.UpdateUserRoles(_userId.Value, _isTenantAdministrator, _isTenantCoordinator, _isTenantHandler, _isReadOnly);

                await OnSubmitCallBack.InvokeAsync();

                // The level check skips the log call when Information is disabled, and the user id
                // goes in as a structured property.
                if (Logger.IsEnabled(LogLevel.Information))
                {
                    Logger.LogInformation("Roles for user: {UserId} have been edited.", _userId);
                }

                await _dialog.Close();
            }
            catch (Exception)
            {
                // A failure at any step, including logging or closing, keeps the loaded id and
                // flags.
                _errorOccurred = true;
            }
        }

        /// <summary>
        /// Loads the user roles and user so that the roles can be changed.
        /// </summary>
        /// <param name="userId">ID of the user</param>
        /// <param name="isTenantAdministrator">Whether the user is a tenant administrator</param>
        /// <param name="IsTenantCoordinator">Whether the user is a tenant coordinator</param>
        /// <param name="IsTenantHandler">Whether the user is a tenant handler</param>
        /// <param name="IsReadOnly">Whether the user is a reader</param>
		public void LoadUser(Guid userId, bool isTenantAdministrator, bool IsTenantCoordinator, bool IsTenantHandler, bool IsReadOnly)
        {
            _userId = userId;
            _isTenantAdministrator = isTenantAdministrator;
            _isTenantCoordinator = IsTenantCoordinator;
            _isTenantHandler = IsTenantHandler;
            _isReadOnly = IsReadOnly;
        }

        private async void CloseCallBackInternal()
        {
            // Role flags are not cleared here, so LoadUser must run again to seed them before the
            // dialog is reused.
            _errorOccurred = false;
            _userId = null;

            await CloseCallBack.InvokeAsync();
        }

        /// <summary>
        /// Each handler replaces only its own flag. For example, unticking the admin box sets just
        /// the administrator flag to false until UpdateRoles sends it.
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
