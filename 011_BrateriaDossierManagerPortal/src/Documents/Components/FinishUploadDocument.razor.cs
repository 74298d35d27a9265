/*
 * Shows the closing step of a document upload wizard. It draws a check mark and a heading, then
 * one row holding two or three buttons. One button fires ResetWizardCallback so the parent can
 * restart the wizard. Another navigates to the document overview of DossierId. A third, shown only
 * when SubsetId is set, navigates to that subset within the dossier.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Core.Constants;

namespace Brateria.DossierManager.Portal.Documents.Components;

public class FinishUploadDocument : ComponentBase
{
    [Inject] public required NavigationManager NavigationManager { get; set; }
    [Parameter] [EditorRequired] public int DossierId { get; set; }
    [Parameter] public Guid? SubsetId { get; set; }
    [Parameter] public EventCallback<string> ResetWizardCallback { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The numbers passed to each builder call are Blazor sequence numbers: fixed literals the
        // renderer uses to match frames between renders, so they must stay unique, in ascending
        // order and unchanged across renders.
        builder.AddMarkupContent(0, "<div class=\"row justify-content-center\"><div class=\"col-auto\"><i class=\"bi-check-lg check-mark\"></i></div></div>");
        builder.AddMarkupContent(1, "<div class=\"row justify-content-center \"><div class=\"col-auto\"><h4 class=\"text-body-tertiary\">Documenten toevoegen afgerond!</h4></div></div>");

        // This row div stays open until the final CloseElement, so every button column below
        // renders inside one row.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row mt-3");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col me-2");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");
        builder.OpenComponent<ComponentLibrary.Components.EvviviaButton.EvviviaButton>(8);
        builder.AddComponentParameter(9, "Type", ComponentLibrary.Styles.Type.Outline);
        builder.AddComponentParameter(10, "Colour", ComponentLibrary.Styles.Colour.Secondary);
        // The callback is created with this component as receiver, so Blazor re-renders this
        // component after the click. The parent's callback is invoked without a value.
        builder.AddComponentParameter(11, "OnButtonClick", EventCallback.Factory.Create(this, new Func<Task>(async () =>
        {
            await ResetWizardCallback.InvokeAsync();
        })));
        builder.AddComponentParameter(12, "ButtonText", "Upload meer bestanden");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col me-2");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        builder.OpenComponent<ComponentLibrary.Components.EvviviaButton.EvviviaButton>(17);
        // The route is built when the button is clicked, not when it is rendered, so it uses the
        // DossierId parameter current at click time.
        builder.AddComponentParameter(18, "OnButtonClick", EventCallback.Factory.Create(this, new Action(() =>
            NavigationManager.NavigateTo(PageRouteConstants.DossierDocumentsRouteWithId(DossierId)))));
        builder.AddComponentParameter(19, "ButtonText", " Naar documenten overzicht");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Because sequence numbers 20 to 28 are fixed, adding or removing this optional column
        // between renders leaves the frames of the other buttons matched correctly.
        if (SubsetId.HasValue)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            builder.OpenComponent<ComponentLibrary.Components.EvviviaButton.EvviviaButton>(24);
            builder.AddComponentParameter(25, "OnButtonClick", EventCallback.Factory.Create(this, new Action(() =>
                NavigationManager.NavigateTo(PageRouteConstants.SubsetRouteWithId(DossierId, SubsetId.Value)))));
            builder.AddComponentParameter(26, "Type", ComponentLibrary.Styles.Type.Outline);
            builder.AddComponentParameter(27, "Colour", ComponentLibrary.Styles.Colour.Secondary);
            builder.AddComponentParameter(28, "ButtonText", " Naar subset");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the row div opened at sequence 2; every OpenElement must have a matching
        // CloseElement or the render tree is malformed.
        builder.CloseElement();
    }
}
