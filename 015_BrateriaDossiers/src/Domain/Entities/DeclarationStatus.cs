namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// What kind of declaration a document is; an original declaration is preferred over its copies
    /// when duplicates are linked.
    /// </summary>
    public enum DeclarationStatus
    {
        Originele_aangifte = 1,
    }
}
