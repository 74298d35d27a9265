/*
 * Fetches release notes as Markdown on demand, converts them to HTML with Markdig and opens a
 * panel to show them. whatsNewClosed clears the open flag.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Documents.Services;
using System.Threading.Tasks;

namespace Brateria.DossierManager.Portal.Common.Components.WhatsNew;

public partial class WhatsNew
{
    [Inject]
    private IDocumentService _documentService { get; set; }

    private MarkupString whatsNewHtml;

    private bool _whatsNewOpen { get; set; }

    private void whatsNewClosed()
    {
        _whatsNewOpen = false;
    }

    private async Task GetWhatsNew()
    {
        var content = await _documentService.GetWhatsNewMarkdownContent();

        // Empty or null content leaves the panel closed and keeps any HTML from an earlier call.
        if(!string.IsNullOrEmpty(content))
        {
            // MarkupString makes the renderer output the HTML as is instead of encoding it as
            // text.
            whatsNewHtml = new MarkupString(Markdig.Markdown.ToHtml(content));
            _whatsNewOpen = true;
        }
    }


}
