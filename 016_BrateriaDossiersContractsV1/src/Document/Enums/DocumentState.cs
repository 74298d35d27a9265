using System.ComponentModel;

namespace Brateria.Dossiers.Contracts.V1.Document.Enums;

/// <summary>
/// Numbered from 1 with fixed values, so default(DocumentState), which is 0, is not a valid state.
/// The display texts are Dutch, unlike the English ones in DocumentActivityType.
/// </summary>
public enum DocumentState
{
    [Description("Nieuw")]
    New = 1,
    
    [Description("Verwerken")]
    Processing = 2,
    
    [Description("Klaar voor validatie")]
    ValidationReady = 3,
    
    [Description("In gebruik")]
    Validating = 4,
    
    [Description("Opgeslagen")]
    Saved = 5,
    
    [Description("Afronden")]
    Finalizing = 6,
    
    [Description("Afgerond")]
    Anonymized = 7,
    
    [Description("Fout")]
    Error = 8,
    
    [Description("Uitval")]
    Failure = 9,
    
    [Description("Wachtrij")]
    Queued = 10,

    [Description("Import in behandeling")]
    ImportPending = 11,
    
    [Description("Op slot")]
    Locked = 12,

    [Description("Bezig met opslaan")]
    Saving = 13,

    // The names the unpack steps use for the same states; the same descriptions, whichever name
    // a lookup by value finds.
    [Description("Wachtrij")]
    Unpacking = Queued,
    [Description("Uitval")]
    Failed = Failure,

    // The e-mail list leaves out documents in this state.
    [Description("Duplicaat behouden")]
    DuplicateRetained = 14,
}
