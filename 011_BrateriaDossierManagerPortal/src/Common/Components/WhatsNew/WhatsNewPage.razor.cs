/*
 * A routable page at "whatsnew" that loads the Markdown release notes once on initialization and
 * renders them as HTML. Only users in one of the four listed roles can open it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Core.Documents.Services;

namespace Brateria.DossierManager.Portal.Common.Components.WhatsNew;

[Route("whatsnew")]
[Authorize(Roles = "IsTenantAdministrator, " +
                   "IsTenantCoordinator, " +
                   "IsTenantHandler, " +
                   "IsReadOnly")]
public partial class WhatsNewPage
{
    [Inject]
    private IDocumentService DocumentService { get; set; }

    private MarkupString whatsNewHtml;
    protected override async Task OnInitializedAsync()
    {
        var content = await DocumentService.GetWhatsNewMarkdownContent();
        // With no content, whatsNewHtml keeps its default value and the page shows no notes.
        if(!string.IsNullOrEmpty(content))
        {
            whatsNewHtml = new MarkupString(Markdig.Markdown.ToHtml(content));
        }
    }
}
