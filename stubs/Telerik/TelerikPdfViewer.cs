// Stand-in for Telerik UI for Blazor's TelerikPdfViewer and PdfViewerToolBar: shows the PDF bytes
// in the browser's own PDF viewer through an <object>; not the vendor's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders Data as a data: URL in an &lt;object&gt;. Without Data, or where the browser has no
/// PDF viewer, a message is shown instead.
/// </summary>
public class TelerikPdfViewer : ComponentBase
{
    [Parameter] public byte[]? Data { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal string? DataUrl => Data is { Length: > 0 } ? "data:application/pdf;base64," + Convert.ToBase64String(Data) : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var url = DataUrl;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"k-pdf-viewer {Class}".Trim());
        builder.AddAttribute(2, "style", $"display:flex;flex-direction:column;height:{Height ?? "auto"};width:{Width ?? "100%"}");

        builder.OpenComponent<CascadingValue<TelerikPdfViewer>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "ChildContent", ChildContent);
        builder.CloseComponent();

        if (url == null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "k-pdf-viewer-empty");
            builder.AddContent(8, "Geen PDF om te tonen.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "object");
            builder.AddAttribute(10, "data", url);
            builder.AddAttribute(11, "type", "application/pdf");
            builder.AddAttribute(12, "style", "flex:1;width:100%;min-height:0");
            builder.OpenElement(13, "p");
            builder.AddContent(14, "Deze browser kan de PDF niet tonen. ");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", url);
            builder.AddAttribute(17, "download", "document.pdf");
            builder.AddContent(18, "Download de PDF");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}

/// <summary>The viewer's toolbar: a download link for the shown PDF.</summary>
public class PdfViewerToolBar : ComponentBase
{
    [CascadingParameter] public TelerikPdfViewer? Viewer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var url = Viewer?.DataUrl;
        if (url == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "k-toolbar k-pdf-viewer-toolbar");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "k-button");
        builder.AddAttribute(4, "href", url);
        builder.AddAttribute(5, "download", "document.pdf");
        builder.AddContent(6, "Download");
        builder.CloseElement();
        builder.CloseElement();
    }
}
