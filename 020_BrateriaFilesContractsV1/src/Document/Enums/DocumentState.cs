/*
 * Defines the states a document can be in, each with a Description attribute that carries its
 * display label.
 */
using System.ComponentModel;

namespace Brateria.Files.Contracts.V1.Document.Enums;

public enum DocumentState
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 is not a named state; later members count on
    /// from there, up to Returned at 16.
    /// </summary>
    [Description("Nieuw")]
    New = 1,
    [Description("Verwerken")]
    Processing,
    [Description("Klaar voor validatie")]
    ValidationReady,
    [Description("In gebruik")]
    Validating,
    [Description("Opgeslagen")]
    Saved,
    [Description("Afronden")]
    Finalizing,
    [Description("Afgerond")]
    Anonymized,
    [Description("Fout")]
    Error,
    [Description("Uitval")]
    Failure,
    [Description("Wachtrij")]
    Queued,
    [Description("Verwijderd")]
    IsRemoved,
    [Description("Import in behandeling")]
    ImportPending,
    [Description("Op slot")]
    Locked,
    [Description("Bezig met opslaan")]
    Saving,
    [Description("Afgewezen")]
    Rejected,
    [Description("Geretourneerd")]
    Returned
}
