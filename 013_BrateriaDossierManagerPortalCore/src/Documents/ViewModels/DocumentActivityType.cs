/*
 * Labels each kind of document activity with a Dutch Description for display. Members are numbered
 * explicitly from 1 to 22, so reordering them does not change their values.
 */
using System.ComponentModel;
using System.Text.Json;
using Brateria.Common.Crosscutting.Helpers;
using Brateria.DossierManager.Portal.Core.Attributes;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// No member has value 0, so default(DocumentActivityType) matches no defined activity.
/// </summary>
public enum DocumentActivityType
{
    [Description("Opmerking bijgewerkt")]
    CommentUpdated = 1,

    [Description("Bestandsnaam gewijzigd")]
    FileNameUpdated = 2,

    [Description("Hash bijgewerkt")]
    HashUpdated = 3,

    [Description("Vergrendeling gewijzigd")]
    LockUpdated = 4,

    [Description("Metadata bijgewerkt")]
    MetadataUpdated = 5,

    [Description("Document geanonimiseerd")]
    Anonymized = 6,

    [Description("Gemarkeerd als klaar voor validatie")]
    ManualValidationReady = 7,

    [Description("Document opnieuw gevalideerd")]
    ReValidated = 8,

    [Description("Proces-ID bijgewerkt")]
    ProcessIdUpdated = 9,

    [Description("Status bijgewerkt")]
    StateUpdated = 10,

    [Description("Tags bijgewerkt")]
    TagsUpdated = 11,

    [Description("Document verwijderd")]
    Deleted = 12,

    [Description("Transactie afgerond")]
    TransactionFinalized = 13,

    [Description("Document ontgrendeld")]
    Unlocked = 14,

    [Description("Document aangemaakt")]
    Created = 15,

    [Description("Document losgekoppeld")]
    Detached = 16,

    [Description("Document hersteld")]
    Recovered = 17,

    [Description("Document teruggezet")]
    Restore = 18,

    /// <summary>
    /// MarkRemoved has the same Description as Deleted (12), so mapping a label back to a member
    /// cannot tell these two apart.
    /// </summary>
    [Description("Document verwijderd")]
    MarkRemoved = 19,

    [Description("Document verplaatst")]
    Move = 20,

    [Description("Document preview bekeken")]
    Preview = 21,

    [Description("Alle zones verwijderd")]
    AllZonesRemoved = 22,
}
