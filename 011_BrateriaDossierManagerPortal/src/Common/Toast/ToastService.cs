using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;

namespace Brateria.DossierManager.Portal.Common.Toast
{
    public class ToastService
    {
        /// <summary>
        /// Stays null until a rendered RenviRo component is assigned; until then every Open call
        /// is silently ignored.
        /// </summary>
        public RenviRo Toast { get; set; }

        public void OpenWarningToast(string text, string title)
        {
            Toast?.ShowWarning(text, title);
        }

        public void OpenSuccessToast(string text, string title)
        {
            Toast?.ShowSuccess(text, title);
        }

        public void OpenErrorToast(string text, string title)
        {
            Toast?.ShowError(text, title);
        }
    }
}
