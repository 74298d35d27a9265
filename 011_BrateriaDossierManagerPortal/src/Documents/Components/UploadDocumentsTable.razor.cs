/*
 * Code-behind for a Blazor table that lists files being uploaded to a dossier, taking the file
 * list and callbacks from its parent. Removing a row edits the parent's list in place and then
 * notifies the parent; two helpers map each file's state and progress to CSS classes.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using Brateria.DossierManager.Portal.Core.Files.Upload;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;

namespace Brateria.DossierManager.Portal.Documents.Components
{
    public partial class UploadDocumentsTable : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public required List<IObservableUploadFile> Files { get; set; }

        [Parameter]
        [EditorRequired]
        public required int DossierId { get; set; }

        [Parameter]
        public EventCallback<string> OnDeleteCallback { get; set; }

        [Parameter]
        public EventCallback<string> NextCallback { get; set; }

        [Parameter]
        public EventCallback<string> PreviousCallback { get; set; }

        [Parameter]
        public EventCallback<string> UploadCallback { get; set; }

        private async Task RemoveFile(IObservableUploadFile file)
        {
            // The list is the parent's own instance, so the removal is visible to the parent
            // before the callback runs.
            Files.Remove(file);
            await OnDeleteCallback.InvokeAsync();
        }

        [Inject]
        protected IDocumentService DocumentService { get; set; }

        [Parameter]
        public bool ImportDone { get; set; }

        [Parameter]
        public bool ImportInProgress { get; set; }

        private static string GetProgressBarColor(IObservableUploadFile file)
        {
            // Only Success is green; every other state shows the primary colour.
            if (file.GetState() == UploadFileStates.Success)
            {
                return "bg-success";
            }
            else
            {
                return "bg-primary";
            }
        }

        private static string GetProgressBarWidthClass(int progress)
        {
            // Rounds to the nearest ten with banker's rounding: 47 gives width-50, while 45 gives
            // width-40.
            var roundedValue = (int)(Math.Round(progress / 10.0) * 10);
            return $"width-{roundedValue}";
        }
    }
}
