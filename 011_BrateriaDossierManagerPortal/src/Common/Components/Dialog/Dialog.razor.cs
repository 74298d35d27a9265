using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Templates.ModalDialogShell;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.Common.Components.Dialog
{
    /// <summary>
    /// This wraps ModalDialogShell. It supplies its own submit and close callbacks so it can show a
    /// busy state and delay the close for the fade-out.
    /// </summary>
    public class Dialog : ComponentBase
    {
        private bool _isLoading;

        /// <summary>
        /// Text placed in dialog header.
        /// </summary>
        [Parameter]
        public string Title { get; set; } = null!;

        /// <summary>
        /// Content of the dialog body.
        /// </summary>
        [Parameter]
        public RenderFragment BodyTemplate { get; set; } = null!;

        /// <summary>
        /// Text displayed on submit button.
        /// </summary>
        [Parameter]
        public string DialogConfirmButtonText { get; set; } = null!;

        /// <summary>
        /// Bootstrap Modal size.
        /// </summary>
        [Parameter]
        public string DialogSize { get; set; } = null!;

        /// <summary>
        /// Bootstrap icon class to display next to the dialog submit button (without preceding "bi- ").
        /// </summary>
        [Parameter]
        public string ConfirmIconText { get; set; } = null!;

        /// <summary>
        /// Text displayed on close button.
        /// </summary>
        [Parameter]
        public string DialogCancelButtonText { get; set; } = null!;

        /// <summary>
        /// On submit callback from dialog.
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback OnSubmitCallBack { get; set; }

        /// <summary>
        /// On close callback from dialog.
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback CloseCallBack { get; set; }
            
        /// <summary>
        /// Should the dialog be visible.
        /// </summary>
        [Parameter, EditorRequired]
        public bool? IsVisible { get; set; }

        [Parameter]
        public bool FooterEnabled { get; set; } = true;
        
        [Parameter]
        public  bool AllowBodyOverflow { get; set; }

        /// <summary>
        /// Allows to disable the submit button 
        /// </summary>
        [Parameter]
        public bool? IsConfirmButtonDisabled { get; set; }
        
        [Parameter]
        public Colour ConfirmButtonColour { get; set; } = Colour.PrimaryButtonColour;
        
        /// <summary>
        /// Null gives no class, so neither the fade-in nor the fade-out applies.
        /// </summary>
        private string ModalAnimationClass => IsVisible == true ? "modal-fade-in" : IsVisible == false ? "modal-fade-out" : string.Empty;

        private async Task HandleSubmit()
        {
            try
            {
                // The callback is bound with this component as receiver. The render after the
                // first yield therefore passes IsLoading true to the shell while the parent's
                // submit runs.
                _isLoading = true;
                await OnSubmitCallBack.InvokeAsync();
            }
            finally
            {
                // The reset sits in finally so a throwing submit still clears the busy state.
                _isLoading = false;
            }
        }
        /// <summary>
        /// Removes the dialog from view, delays for 0.5 seconds to allow animation to play before invoking callback to close the modal
        /// </summary>
        public async Task Close()
        {
            // This overwrites the parameter locally. The next render of the parent supplies its
            // own value again.
            IsVisible = false;
            // When Close runs through the shell's callback, the hidden state has already rendered
            // before this wait. When it is called directly, nothing re-renders until the line
            // below, after the delay.
            await Task.Delay(500);
            StateHasChanged();
            await CloseCallBack.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalDialogShell>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.AddComponentParameter(2, "BodyTemplate", BodyTemplate);
            builder.AddComponentParameter(3, "DialogConfirmButtonText", DialogConfirmButtonText);
            builder.AddComponentParameter(4, "DialogCancelButtonText", DialogCancelButtonText);
            builder.AddComponentParameter(5, "DialogSize", DialogSize);
            builder.AddComponentParameter(6, "ConfirmIconText", ConfirmIconText);
            builder.AddComponentParameter(7, "FooterEnabled", FooterEnabled);
            builder.AddComponentParameter(8, "ConfirmButtonColour", ConfirmButtonColour);
            // The wrappers are passed instead of the parent's callbacks, so the busy state and the
            // delayed close always run here first.
            builder.AddComponentParameter(9, "OnSubmitCallBack", EventCallback.Factory.Create(this, HandleSubmit));
            builder.AddComponentParameter(10, "CloseCallBack", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(11, "IsVisible", IsVisible);
            builder.AddComponentParameter(12, "AllowBodyOverflow", AllowBodyOverflow);
            builder.AddComponentParameter(13, "IsConfirmButtonDisabled", IsConfirmButtonDisabled);
            // _isLoading is a field, so the shell sees a change only when this component
            // re-renders.
            builder.AddComponentParameter(14, "IsLoading", _isLoading);
            builder.CloseComponent();
        }
    }
}
