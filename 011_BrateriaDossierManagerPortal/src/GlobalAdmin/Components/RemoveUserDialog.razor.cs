/*
 * Confirms and carries out the removal of a single user. A caller first passes the user's id and
 * email to LoadUser. RemoveUser then asks the user service to remove that id, invokes
 * OnSubmitCallBack and closes the dialog, or sets an error flag and stays open if any exception
 * occurs. CloseCallBackInternal clears the loaded user and the flag before forwarding to
 * CloseCallBack.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Common.Components.Dialog;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
    public partial class RemoveUserDialog : ComponentBase
    {
        [Parameter, EditorRequired]
        public bool? IsVisible { get; set; }

        [Parameter, EditorRequired]
        public EventCallback CloseCallBack { get; set; }

        [Parameter, EditorRequired]
        public EventCallback OnSubmitCallBack { get; set; }

        [Parameter]
        public string? UserEmail { get; set; }

        [Parameter]
        public Guid? TenantId { get; set; }

        [Inject]
        protected IUserService UserService { get; set; } = null!;

        private Guid? _userId { get; set; }
        private Dialog? _dialog;
        private bool _errorOccurred;

        /// <summary>
        /// Both checks throw outside the try, so a missing dialog reference or an unloaded user is
        /// not reported through the error flag.
        /// </summary>
        private async Task RemoveUser()
        {
            if (_dialog == null)
                throw new InvalidOperationException($"Ref to _dialog is required!");

            if (_userId == null)
                throw new InvalidOperationException($"DocumentId is required!");

            try
            {
                await UserService.RemoveUser(_userId.Value);

                await OnSubmitCallBack.InvokeAsync();
                await _dialog.Close();
            }
            catch (Exception)
            {
                // Any failure from the removal, the callback or closing lands here, and the loaded
                // user is kept.
                _errorOccurred = true;
            }
        }

        public void LoadUser(Guid userId, string userEmail)
        {
            _userId = userId;
            UserEmail = userEmail;
        }

        private async void CloseCallBackInternal()
        {
            _errorOccurred = false;
            _userId = null;
            UserEmail = null;

            await CloseCallBack.InvokeAsync();
        }
    }
}
