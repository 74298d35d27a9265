/*
 * Renders the footer row of the monitor documents table straight into a render tree, with paging
 * buttons on the left, actions on the current selection in the centre, and a page-size picker with
 * the document total on the right. Every button and the picker only raise callbacks that the class
 * reads from its base, together with PageNumber, TotalPages, SelectedCount, PageSize and
 * TotalDocuments, so the parent component does the actual work.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.Core.Monitor.ViewModels;
using ButtonColour = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Colour;
using ButtonRadius = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Radius;
using ButtonType = Brateria.DossierManager.Portal.ComponentLibrary.Styles.Type;
using EvviviaButton = Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton.EvviviaButton;


namespace Brateria.DossierManager.Portal.GlobalAdmin.Components;

public class MonitorDocumentsTableActionBar : MonitorTableActionBarBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A single cell with a colspan of 100 stretches the bar across the whole row, whatever
        // number of columns the table has.
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "colspan", "100");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");

        // Paging
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col d-flex align-items-center justify-content-start");
        // PageNumber is zero-based, so both backward buttons are disabled on page 0.
        AddButton(builder, 6, "bi-chevron-double-left", PageNumber == 0,
            () => ChangePageCallback.InvokeAsync(0), "Eerste pagina");
        AddButton(builder, 7, "bi-chevron-left", PageNumber == 0,
            () => ChangePageCallback.InvokeAsync(PageNumber - 1), "Vorige pagina");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-body-secondary me-2");
        builder.AddContent(10, "Pagina ");
        // The label shows one-based numbers: an index of 0 with 5 pages reads "Pagina 1/5".
        builder.AddContent(11, PageNumber + 1);
        builder.AddContent(12, "/");
        builder.AddContent(13, TotalPages);
        builder.CloseElement();
        // The last valid index is TotalPages - 1, so with 5 pages the forward buttons are disabled
        // from index 4. With 0 pages, 0 >= -1 also disables them.
        AddButton(builder, 14, "bi-chevron-right", PageNumber >= TotalPages - 1,
            () => ChangePageCallback.InvokeAsync(PageNumber + 1), "Volgende pagina");
        AddButton(builder, 15, "bi-chevron-double-right", PageNumber >= TotalPages - 1,
            () => ChangePageCallback.InvokeAsync(TotalPages - 1), "Laatste pagina");
        builder.CloseElement();

        // Selection actions
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "col d-flex align-items-center justify-content-center");
        builder.AddMarkupContent(18, "<i class=\"bi-check-lg text-primary me-1\"></i>");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "text-body-secondary-emphasis me-2");
        builder.AddContent(21, SelectedCount);
        builder.AddContent(22, " geselecteerd");
        builder.CloseElement();
        // All three selection actions are disabled while nothing is selected, so their handlers
        // only run with at least one selected row.
        AddButton(builder, 23, "bi-tools", SelectedCount == 0, RecoverSelected, "Repareer geselecteerde");
        AddButton(builder, 24, "bi-wrench-adjustable", SelectedCount == 0, RecoverAndProcessSelected, "Repareer en verwerk geselecteerde");
        AddButton(builder, 25, "bi-trash3", SelectedCount == 0, DeleteSelected, "Verwijder geselecteerde");
        builder.CloseElement();

        // Page size and totals
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col d-flex align-items-center justify-content-end");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "d-flex align-items-center");
        builder.OpenElement(30, "select");
        builder.AddAttribute(31, "class", "form-select form-select-sm me-2");
        builder.AddAttribute(32, "style", "width:auto");
        // Creating the callback with this as receiver makes this component re-render after the
        // handler finishes.
        builder.AddAttribute(33, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChanged));
        // Only 10, 20 and 50 are offered. If PageSize holds any other value, no option is marked
        // selected.
        AddPageSizeOption(builder, 34, 10);
        AddPageSizeOption(builder, 35, 20);
        AddPageSizeOption(builder, 36, 50);
        builder.CloseElement();
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "text-body-secondary text-lowercase");
        builder.AddContent(39, TotalDocuments);
        builder.AddContent(40, " Documenten");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string icon, bool disabled, Func<Task> onClick, string toolTip)
    {
        // Opening a region at the caller's sequence number gives the inner frames their own
        // numbering from 0, so calling the helper several times keeps sequence numbers unique and
        // stable for Blazor's diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<EvviviaButton>(0);
        builder.AddComponentParameter(1, "Colour", ButtonColour.Secondary);
        builder.AddComponentParameter(2, "Type", ButtonType.Outline);
        builder.AddComponentParameter(3, "Radius", ButtonRadius.Default);
        builder.AddComponentParameter(4, "Icon", icon);
        builder.AddComponentParameter(5, "Disabled", disabled);
        // The receiver this makes the bar re-render after the click callback completes.
        builder.AddComponentParameter(6, "OnButtonClick", EventCallback.Factory.Create(this, onClick));
        builder.AddComponentParameter(7, "ToolTip", toolTip);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddPageSizeOption(RenderTreeBuilder builder, int sequence, int size)
    {
        // Uses the same region pattern as AddButton, so each option's frames are numbered from 0
        // inside its own region.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", size.ToString());
        // Blazor leaves out a boolean attribute that is false, so only the option matching
        // PageSize gets the selected attribute.
        builder.AddAttribute(2, "selected", PageSize == size);
        builder.AddContent(3, $"{size} per pagina");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private Task RecoverSelected()
    {
        // Passes no argument, so the parent decides which rows count as selected.
        return RecoverSelectedCallback.InvokeAsync();
    }

    private Task RecoverAndProcessSelected()
    {
        return RecoverAndProcessSelectedCallback.InvokeAsync();
    }

    private Task DeleteSelected()
    {
        return DeleteSelectedCallback.InvokeAsync();
    }

    private async Task OnPageSizeChanged(ChangeEventArgs e)
    {
        // A null or non-numeric value is ignored and no callback is raised. Every option value
        // here is an integer string, so a normal change always parses.
        if (int.TryParse(e.Value?.ToString(), out var newSize))
        {
            await ChangePageSizeCallback.InvokeAsync(newSize);
        }
    }
}
