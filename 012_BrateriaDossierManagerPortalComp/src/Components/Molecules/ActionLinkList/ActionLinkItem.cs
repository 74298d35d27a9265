namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.ActionLinkList;

/// <summary>
/// One link of an ActionLinkList: the text shown and the address it opens.
/// </summary>
public sealed class ActionLinkItem
{
    public string Text { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}
