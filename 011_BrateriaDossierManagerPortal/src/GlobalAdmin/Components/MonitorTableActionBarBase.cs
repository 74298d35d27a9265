using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
    /// <summary>
    /// Abstract base holding the parameters shared by monitor table action bars; it only declares
    /// state and callbacks, so rendering and paging logic live in the derived component.
    /// </summary>
    public abstract class MonitorTableActionBarBase : ComponentBase
    {
        /// <summary>
        /// The callback that is called when the recover button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback RecoverSelectedCallback { get; set; }

        /// <summary>
        /// The callback that is called when the recover and process button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback RecoverAndProcessSelectedCallback { get; set; }

        /// <summary>
        /// The callback that is called when the delete button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback DeleteSelectedCallback { get; set; }

        /// <summary>
        /// The callback that is called when the page is changed.
        /// </summary>
        [Parameter]
        public EventCallback<int> ChangePageCallback { get; set; }

        /// <summary>
        /// The callback that is called when the page size is changed.
        /// </summary>
        [Parameter]
        public EventCallback<int> ChangePageSizeCallback { get; set; }

        /// <summary>
        /// The current page number.
        /// </summary>
        [Parameter]
        public int PageNumber { get; set; }

        /// <summary>
        /// The total number of pages.
        /// </summary>
        [Parameter]
        public int TotalPages { get; set; }

        /// <summary>
        /// The current page size.
        /// </summary>
        [Parameter]
        public int PageSize { get; set; }

        /// <summary>
        /// The number of selected documents.
        /// </summary>
        [Parameter]
        public int SelectedCount { get; set; }

        /// <summary>
        /// Total number of documents.
        /// </summary>
        [Parameter]
        public int TotalDocuments { get; set; }

        /// <summary>
        /// Whether every document on the current page is selected.
        /// </summary>
        [Parameter]
        public bool PageSelected { get; set; }

        /// <summary>
        /// The documents on the current page.
        /// </summary>
        [Parameter]
        public List<MonitorDocumentViewModel> Documents { get; set; } = new List<MonitorDocumentViewModel>();

        /// <summary>
        /// The documents selected across pages.
        /// </summary>
        [Parameter]
        public List<MonitorDocumentViewModel> SelectedDocuments { get; set; } = new List<MonitorDocumentViewModel>();
    }
}
