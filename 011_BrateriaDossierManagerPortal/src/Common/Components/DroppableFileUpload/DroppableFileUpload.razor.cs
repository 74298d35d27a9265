/*
 * Renders a file drop zone: a card that gets a hover class while files are dragged over it, a
 * multi-select InputFile, helper text, and a RenviRo component used to show errors. When files are
 * selected, OnChange checks the count. Selections over 2000 files get an error through the
 * captured RenviRo. Any other selection is passed to the parent's OnFileSelectChange callback. The
 * drag handlers only set _hoverClass. The component re-renders after each handled event, which
 * applies the new class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo;

namespace Brateria.DossierManager.Portal.Common.Components.DroppableFileUpload
{
    public class DroppableFileUpload : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element and markup fragment built here, so CSS scoped
        /// to this component matches them.
        /// </summary>
        private const string ScopeAttribute = "b-z4lzj9uslm";

        private ElementReference _fileDropContainer;
        private InputFile _inputFile = null!;
        /// <summary>
        /// This value only feeds the size text: 2048 / 1000 = 2.048, rounded to 0 decimals, so the
        /// text reads "Max bestandsgrootte is 2GB".
        /// </summary>
        private const double FileSizeLimit = 2048;
        private string _hoverClass = string.Empty;

        [Parameter, EditorRequired]
        public EventCallback<InputFileChangeEventArgs> OnFileSelectChange { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the first render
        /// completes; this is why OnChange uses a null-conditional call.
        /// </summary>
        private RenviRo? _toast { get; set; }

        private void OnDragEnter(DragEventArgs e)
        {
            _hoverClass = "hover";
        }

        private void OnDragLeave(DragEventArgs e)
        {
            _hoverClass = string.Empty;
        }

        private async Task OnChange(InputFileChangeEventArgs e)
        {
            // Exactly 2000 files is still passed on. With 2001 or more, the error is shown and the
            // parent callback is not invoked for that selection.
            if (e.FileCount > 2000)
            {
                _toast?.ShowError("Je kan maximaal 2000 losse documenten uploaden. Gebruik een zip voor meerdere bestanden",
                    "Er is een fout opgetreden");
            }
            else
            {
                await OnFileSelectChange.InvokeAsync(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // _hoverClass is either empty or "hover", so the class string ends in a trailing space
            // or in " hover".
            builder.AddAttribute(1, "class", "card file-drop-zone " + _hoverClass);
            builder.AddAttribute(2, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnter));
            builder.AddAttribute(3, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, OnDragLeave));
            // dragover reuses OnDragEnter, so the hover class is set again while the pointer moves
            // over the zone, including after a dragleave fired when crossing into a child element.
            builder.AddAttribute(4, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnter));
            builder.AddAttribute(5, ScopeAttribute);
            builder.AddElementReferenceCapture(6, value => _fileDropContainer = value);

            builder.AddMarkupContent(7,
                $"<i class=\"upload-icon p-3 bi-file-earmark-arrow-up-fill\" {ScopeAttribute}></i>\r\n    ");
            builder.AddMarkupContent(8,
                $"<h4 class=\"text-body-tertiary\" {ScopeAttribute}>Sleep uw bestanden hier naartoe</h4>\r\n\r\n    ");
            builder.AddMarkupContent(9,
                $"<div class=\"row w-100 align-items-center mt-3 mb-3\" {ScopeAttribute}>" +
                $"<div class=\"col d-flex justify-content-end\" {ScopeAttribute}><hr class=\"border border-1 opacity-75 width\" {ScopeAttribute}></div>\r\n        " +
                $"<div class=\"col-auto\" {ScopeAttribute}><div class=\"text-body-tertiary text-opacity-25\" {ScopeAttribute}>of</div></div>\r\n        " +
                $"<div class=\"col d-flex justify-content-start\" {ScopeAttribute}><hr class=\"border border-1 opacity-75 width\" {ScopeAttribute}></div>" +
                "</div>\r\n\r\n    ");

            builder.OpenComponent<InputFile>(10);
            // multiple allows several files per selection, which is why OnChange checks FileCount.
            builder.AddComponentParameter(11, "multiple", true);
            builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
            builder.AddComponentParameter(13, "class", "file-drop-zone-input");
            // Keeps a reference to the InputFile instance; the reference is replaced on each
            // render that recreates it.
            builder.AddComponentReferenceCapture(14, value => _inputFile = (InputFile)value);
            builder.CloseComponent();

            builder.AddMarkupContent(15, "\r\n\r\n    ");
            builder.AddMarkupContent(16,
                $"<label class=\"btn pointer btn-link mb-3\" {ScopeAttribute}><i class=\"bi-folder-fill fs-6 me-2\" {ScopeAttribute}></i> Selecteer bestanden\r\n    </label>\r\n\r\n    ");

            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "fs-6 fw-light text-body-tertiary text-opacity-50");
            builder.AddAttribute(19, ScopeAttribute);
            builder.AddContent(20, "Max bestandsgrootte is ");
            builder.AddContent(21, Math.Round(FileSizeLimit / 1000, 0));
            builder.AddContent(22, "GB");
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n\t");
            builder.AddMarkupContent(24,
                $"<p class=\"fs-6 fw-light text-body-tertiary text-opacity-50\" {ScopeAttribute}>Je kan maximaal 2000 losse bestanden tegelijk uploaden, gebruik een zip bij meerdere bestanden.</p>");
            // Closes the outer drop-zone div opened first, so the InputFile, label and both
            // paragraphs all sit inside it.
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n\r\n");

            // Rendered after the drop zone and captured into _toast so that OnChange can show
            // errors.
            builder.OpenComponent<RenviRo>(26);
            builder.AddComponentReferenceCapture(27, value => _toast = (RenviRo)value);
            builder.CloseComponent();
        }
    }
}
