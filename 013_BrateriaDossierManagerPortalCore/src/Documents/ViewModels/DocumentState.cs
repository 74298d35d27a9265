/*
 * Document lifecycle states, each with a Dutch Description and a Color for display, numbered
 * explicitly from 1 to 14.
 */
using System.ComponentModel;
using Brateria.DossierManager.Portal.Core.Attributes;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels;

/// <summary>
/// Colors are not unique, since gray, blue, red and darkgray each cover several states, so a color
/// alone does not identify a state, and no member has value 0.
/// </summary>
public enum DocumentState
{
    [Description("Nieuw")]
    [Color("blue")]
    New = 1,
    [Description("Verwerken")]
    [Color("gray")]
    Processing = 2,
    [Description("Klaar voor validatie")]
    [Color("blue")]
    ValidationReady = 3,
    [Description("In gebruik")]
    [Color("gray")]
    Validating = 4,
    [Description("Opgeslagen")]
    [Color("orange")]
    Saved = 5,
    [Description("Afronden")]
    [Color("gray")]
    Finalizing = 6,
    [Description("Afgerond")]
    [Color("green")]
    Anonymized = 7,
    [Description("Fout")]
    [Color("red")]
    Error = 8,
    [Description("Uitval")]
    [Color("red")]
    Failure = 9,
    [Description("Wachtrij")]
    [Color("gray")]
    Queued = 10,
    [Description("Verwijderd")]
    [Color("darkgray")]
    Removed = 11,
    [Description("Import in behandeling")]
    [Color("darkgray")]
    ImportPending = 12,
    [Description("Op slot")]
    [Color("darkgreen")]
    Locked = 13,
    [Description("Bezig met opslaan")]
    [Color("gray")]
    Saving = 14,
}
